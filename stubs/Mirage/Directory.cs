// Stands in for the Mirage plug-in's Mirage.Domain.Directory: the folder where it keeps this PC's
// recordings of the local player's voice (one Ogg Opus file per spoken line). The host says where
// that folder is, as Mirage's own configuration would.
namespace Mirage.Domain
{
    public static class Directory
    {
        public static string recordingDirectory { get; set; }
    }
}
