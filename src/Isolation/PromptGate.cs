namespace Isolation
{
    // When may Isolation's voice-sharing question be asked? Decided from state, frame by frame.
    //
    //  * Only while the caller reports it wanted and eligible; either going false resets the wait.
    //  * Never over Mimic's own card: while it is up, and for a short time after it was last seen,
    //    we wait.
    //  * A brief settle before asking; a longer one when Mimic is present but cannot tell us
    //    whether its card is up.
    //  * Once open, nothing more is decided until Closed() is called.
    public sealed class PromptGate
    {
        public enum Phase
        {
            Idle,             // nothing pending
            Waiting,          // settling before asking
            WaitingForMimic,  // eligible, but Mimic's card is up or was seen very recently
            Open,             // the question is on screen
        }

        public float SettleSeconds = 4f;
        public float AfterMimicSeconds = 2f;   // let Mimic's card close fully before we open
        public float FallbackSeconds = 8f;     // wait used when Mimic's card state is unknown

        public Phase State { get; private set; } = Phase.Idle;

        private float _since = -1f;
        /// <summary>
        /// Negative infinity lets the after-card check pass until the card has been seen once.
        /// </summary>
        private float _mimicSeenAt = float.NegativeInfinity;

        // want: Isolation is on and sharing still needs an answer
        // eligible: want, in game, in orbit, player free, and others present
        // mimicPresent: Mimic is loaded; mimicOpen: is Mimic's card up right now (null: unknown)
        public bool Update(float now, bool want, bool eligible, bool mimicPresent, bool? mimicOpen)
        {
            if (State == Phase.Open)
            {
                return false;
            }

            // The sighting is recorded before the want/eligible check, so it is tracked even while
            // idle.
            if (mimicOpen == true)
            {
                _mimicSeenAt = now;
            }

            if (!want || !eligible)
            {
                State = Phase.Idle;
                _since = -1f;
                return false;
            }

            // _since is set on the first eligible frame, and card waits do not reset it. Example:
            // eligible at 0 and card seen until 5 means it opens at 7, not 9.
            if (_since < 0f)
            {
                _since = now;
            }

            if (mimicOpen == true)
            {
                State = Phase.WaitingForMimic;
                return false;
            }
            if (now - _mimicSeenAt < AfterMimicSeconds)
            {
                State = Phase.WaitingForMimic;
                return false;
            }

            // Example: bridge loaded but card state unknown means asking 8 seconds after the first
            // eligible frame.
            float wait = (mimicPresent && mimicOpen == null) ? FallbackSeconds : SettleSeconds;
            if (now - _since < wait)
            {
                State = Phase.Waiting;
                return false;
            }

            State = Phase.Open;
            return true;
        }

        public void Closed()
        {
            State = Phase.Idle;
            _since = -1f;
        }
    }
}
