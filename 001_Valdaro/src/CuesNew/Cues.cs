/*
 * Two zero-based enumerations: cue audio looping modes and output display modes.
 */
using Valdaro.CuesNew;
using Valdaro.Output;

namespace Valdaro.CuesNew
{
    public enum AudioLoopMode
    {
        LoopOff = 0,
        LoopOn,
        LoopAll,
    }
}

namespace Valdaro.Output
{
    public enum DisplayMode
    {
        None = 0,
        Prep,
        Solo,
        Dual,
    }
}
