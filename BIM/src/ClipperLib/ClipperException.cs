/*
 * Exception subclass whose message is the description passed to its constructor.
 */
#define use_int32
using System;
namespace ClipperLib
{
    internal class ClipperException : Exception
    {
        public ClipperException(string description) : base(description) { }
    }
}
