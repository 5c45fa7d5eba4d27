namespace dradetra.Services.helper
{
    /// <summary>
    /// The outcome of one backend call. HasException with IsHttpException: nothing answered
    /// (IsNetworkAvailable false) or the server failed (5xx); HasException alone: an answer that
    /// could not be read. A 401/403 clears IsAuth.
    /// </summary>
    public class OperationResult<T>
    {
        public T Content { get; set; }
        public bool IsFine { get; set; }
        public bool IsAuth { get; set; } = true;
        public bool Is403_401 => !IsAuth;
        public bool HasException { get; set; }
        public bool IsHttpException { get; set; }
        public bool IsNetworkAvailable { get; set; } = true;
        /// <summary>
        /// The service's message when the call is not fine.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
