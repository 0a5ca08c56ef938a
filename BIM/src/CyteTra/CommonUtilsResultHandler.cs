/*
 * Translates an integer result code into a CommonUtilsHandleResult value through one static
 * switch, keeping no state between calls.
 */
namespace BIM.CyteTra
{
    static class CommonUtilsResultHandler
    {
        /// <summary>
        /// Code 1 maps to None, meaning no error. 0 and any unlisted code, negatives included, map
        /// to UnknownError.
        /// </summary>
        public static CommonUtilsHandleResult Handle(int resultCode)
        {
            // Each code from 2 to 5 has its own case; a new code needs a case added here, or it
            // falls to default.
            switch (resultCode)
            {
                case 1:
                    return CommonUtilsHandleResult.None;
                // Case 0 gives the same value as default, so removing it would not change any
                // result.
                case 0:
                    return CommonUtilsHandleResult.UnknownError;
                case 2:
                    return CommonUtilsHandleResult.NetworkError;
                case 3:
                    return CommonUtilsHandleResult.ClientIDUnset;
                case 4:
                    return CommonUtilsHandleResult.InvalidEvent;
                case 5:
                    return CommonUtilsHandleResult.InvalidParams;
                default:
                    return CommonUtilsHandleResult.UnknownError;
            }
        }
    }
}
