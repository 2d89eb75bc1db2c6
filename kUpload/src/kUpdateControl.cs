using KUploadBase;

namespace kUpload
{
    /// <summary>
    /// The upload control under its older name and events, as FirmwareUpdate uses it. The upload
    /// itself is KUpdateControlBase's; this face tells its outcome through statusChanged.
    /// </summary>
    public class kUpdateControl : KUpdateControlBase
    {
        public new enum EVENT_STATUS
        {
            UPLOAD_OK,
            UPLOAD_OK_NO_RESET,
            UPLOAD_ERROR,
            UPLOAD_CANCEL,
            CONNECTION_LOST
        };

        public delegate void statusChangedHandler(object sender, EVENT_STATUS status);
        public event statusChangedHandler statusChanged;

        /// <summary>
        /// Milliseconds the unit is given to finish after an upload that restarts it by itself.
        /// </summary>
        public int timeToWaitOnFinalize = 5000;

        public string connectedModelName
        {
            get { return ConnectedModelName; }
            set { ConnectedModelName = value; }
        }

        protected override void OnUploadFinished(UploadResult result, string message)
        {
            EVENT_STATUS status = EVENT_STATUS.UPLOAD_ERROR;
            switch (result)
            {
                case UploadResult.Ok:
                    status = EVENT_STATUS.UPLOAD_OK;
                    break;
                case UploadResult.OkNoReset:
                    status = EVENT_STATUS.UPLOAD_OK_NO_RESET;
                    break;
                case UploadResult.Canceled:
                    status = EVENT_STATUS.UPLOAD_CANCEL;
                    break;
                case UploadResult.ConnectionLost:
                    status = EVENT_STATUS.CONNECTION_LOST;
                    break;
            }
            if (statusChanged != null)
                statusChanged(this, status);
        }
    }
}
