using BepInEx.Configuration;

namespace Isolation
{
    // Values are saved by number: never reorder.
    public enum FriendDeadModeOption
    {
        /// <summary>
        /// EnvironmentOnly is 0, so it is the default value.
        /// </summary>
        EnvironmentOnly,
        All,
        Off
    }

    // Corners in the same order the corner picker's own dropdown lists them
    public enum MeterCornerOption
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    // Never reorder this: values are saved by number.
    public enum SoloModeOption
    {
        Off,
        EnvironmentOnly
    }

    // Changing which option is which also changes the number every LethalConfig user has saved, so
    // the values stay what they were: 0 Ask, 1 Yes, 2 No.
    public enum ShareAnswer
    {
        /// <summary>
        /// Ask is 0, so an unset ShareAnswer field reads as Ask.
        /// </summary>
        Ask,
        Yes,
        No
    }
}
