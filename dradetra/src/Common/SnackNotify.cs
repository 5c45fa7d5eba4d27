namespace dradetra.Common
{
    /// <summary>
    /// What the snackbar shows: a message, a progress bar or an action button.
    /// </summary>
    public class SnackNotify
    {
        public bool IsOpen { get; set; }
        public bool IsProgress { get; set; }
        public string Message { get; set; }
        public bool IsAction { get; set; }
        public string ActionText { get; set; }

        public void Clear()
        {
            IsOpen = false;
            IsProgress = false;
            Message = null;
            IsAction = false;
            ActionText = null;
        }
    }
}
