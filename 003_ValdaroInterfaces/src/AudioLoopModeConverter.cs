/*
 * Maps loop modes between the DTO enum and the interface enum in both directions, with the three
 * named values matching one to one.
 */
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public class AudioLoopModeConverter
	{
		public static AudioLoopMode FromDTOMode(AudioLoopModeDTO mode)
		{
			switch (mode)
			{
				case AudioLoopModeDTO.NoLoop:		return AudioLoopMode.LoopOff;
				case AudioLoopModeDTO.LoopCurrent:		return AudioLoopMode.LoopOn;
				case AudioLoopModeDTO.LoopAll:		return AudioLoopMode.LoopAll;
			}
			// Any input that matches no case, such as a cast number outside the enum, falls back
			// to LoopOff.
			return AudioLoopMode.LoopOff;
		}

		public static AudioLoopModeDTO ToDTOMode(AudioLoopMode mode)
		{
			switch (mode)
			{
				case AudioLoopMode.LoopOff:	return AudioLoopModeDTO.NoLoop;
				case AudioLoopMode.LoopOn:		return AudioLoopModeDTO.LoopCurrent;
				case AudioLoopMode.LoopAll:	return AudioLoopModeDTO.LoopAll;
			}
			return AudioLoopModeDTO.NoLoop;
		}
	}
}
