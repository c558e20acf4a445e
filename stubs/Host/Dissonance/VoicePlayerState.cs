// Stands in for Dissonance's VoicePlayerState: whether a player's voice is being heard right now and
// whether this PC muted them. The host sets both from its scenario.
namespace Dissonance
{
    public partial class VoicePlayerState
    {
        public bool IsSpeaking { get; set; }
        public bool IsLocallyMuted { get; set; }
    }
}
