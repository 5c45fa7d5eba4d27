using dradetra.Core.PipeService;

namespace dradetra.Util
{
    public static class SingletonApp
    {
        private static dradetraPipeClient _dradetraPipe;

        /// <summary>
        /// Set to null on logout; the next reader gets a new client.
        /// </summary>
        public static dradetraPipeClient dradetraPipe
        {
            get => _dradetraPipe ?? (_dradetraPipe = new dradetraPipeClient());
            set => _dradetraPipe = value;
        }
    }
}
