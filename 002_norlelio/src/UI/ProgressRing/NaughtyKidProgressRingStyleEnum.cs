/*
 * Names the progress ring animation styles; values are implicit and numbered from 0 in declaration
 * order, so inserting a member shifts every later value.
 */
using System.Windows.Controls;

namespace norlelio.UI.ProgressRing
{
    public enum NaughtyKidProgressRingStyleEnum
    {
        RotatingPlaneProgressRingStyle,
        DoubleBounceProgressRingStyle,
        WaveProgressRingStyle,
        WanderingCubesProgressRingStyle,
        PulseProgressRingStyle,
        ChasingDotsProgressRingStyle,
        ThreeBounceProgressRingStyle,
        CircleProgressRingStyle
    }
}
