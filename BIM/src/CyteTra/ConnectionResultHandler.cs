namespace BIM.CyteTra
{
    /// <summary>
    /// Turns the codes of the renderer link (StartLinkD5Render, GetD5RenderStatus,
    /// D5ProcessedSyncConnect) into a ConnectionHandleResult. The mapping opens no window; the
    /// reason of a failure is shown by ShowFailure alone, so the path that succeeds opens none.
    /// </summary>
    static class ConnectionResultHandler
    {
        /// <summary>
        /// Maps the code and shows the reason when it is not Success. A renderer that is not
        /// installed gives NeedRetry once the user has picked its folder, Failed otherwise.
        /// </summary>
        public static ConnectionHandleResult Handle(int connectRet)
        {
            ConnectionHandleResult result = GetResult(connectRet);
            if (result != ConnectionHandleResult.Success)
            {
                result = ShowFailure(connectRet, result);
            }
            return result;
        }

        /// <summary>
        /// True when the link is on and the renderer answers ready. showWarning shows the reason
        /// when it is not.
        /// </summary>
        public static bool CheckD5Status(bool showWarning)
        {
            if (!AppRevit.LinkOn)
            {
                if (showWarning)
                {
                    ShowFailure(1, ConnectionHandleResult.Failed);
                }
                return false;
            }
            return IsD5Ready(showWarning);
        }

        /// <summary>
        /// The renderer's own status, also asked by StartRecord before the link is on. A user
        /// cancel counts as code 7.
        /// </summary>
        internal static bool IsD5Ready(bool showWarning)
        {
            bool userCancel = false;
            int statusRet = D5Plugin.GetD5RenderStatus(ref userCancel);
            if (userCancel)
            {
                statusRet = 7;
            }
            ConnectionHandleResult result = GetResult(statusRet);
            if (result == ConnectionHandleResult.Success)
            {
                return true;
            }
            if (showWarning)
            {
                ShowFailure(statusRet, result);
            }
            return false;
        }

        /// <summary>
        /// 0 success; 1 failed; 2 not installed (retry once a folder is picked); 3 no project open
        /// in the renderer; 4 rendering; 5 updating; 6 file not saved; 7 cancelled by the user;
        /// 8 busy, retry. Any other code is Failed.
        /// </summary>
        static ConnectionHandleResult GetResult(int connectRet)
        {
            switch (connectRet)
            {
                case 0:
                    return ConnectionHandleResult.Success;
                case 2:
                    return ConnectionHandleResult.NeedRetry;
                case 4:
                    return ConnectionHandleResult.Rendering;
                case 7:
                    return ConnectionHandleResult.UserCancelled;
                case 8:
                    return ConnectionHandleResult.NeedRetry;
                default:
                    return ConnectionHandleResult.Failed;
            }
        }

        static ConnectionHandleResult ShowFailure(int connectRet, ConnectionHandleResult result)
        {
            switch (connectRet)
            {
                case 2:
                    // The window stores the folder and tells the native side; only a picked
                    // folder is worth another try.
                    return WarningFormSelectPathWpf.Toggle(StringRes.ConnRetNotInstalledSelect) == true ? ConnectionHandleResult.NeedRetry : ConnectionHandleResult.Failed;
                case 3:
                    WarningFormWpf.Toggle(StringRes.ConnRetNotOpen);
                    break;
                case 4:
                    WarningFormWpf.Toggle(StringRes.ConnRetD5IsRendering);
                    break;
                case 5:
                    WarningFormWpf.Toggle(StringRes.ConnRetIsUpdating);
                    break;
                case 6:
                    WarningFormWpf.Toggle(StringRes.ConnRetNotSaved);
                    break;
                case 7:
                    WarningFormWpf.Toggle(StringRes.ConnRetUserCancel);
                    break;
                case 8:
                    WarningFormWpf.Toggle(StringRes.BadD5Status);
                    break;
                default:
                    WarningFormWpf.Toggle(StringRes.ConnRetUnknownError);
                    break;
            }
            return result;
        }
    }
}
