using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public class AudioLoopModeConverter
	{
		/// <summary>
		/// Unknown values fall back to LoopOff, so a bad input silently disables looping.
		/// </summary>
		public static AudioLoopMode FromDTOMode(AudioLoopModeDTO mode)
		{
			switch (mode)
			{
				case AudioLoopModeDTO.alLoopOff:		return AudioLoopMode.LoopOff;
				case AudioLoopModeDTO.alLoopOn:		return AudioLoopMode.LoopOn;
				case AudioLoopModeDTO.alLoopAll:		return AudioLoopMode.LoopAll;
			}
			return AudioLoopMode.LoopOff;
		}

		/// <summary>
		/// Mapping is by name, so enum numbering on either side may change independently.
		/// </summary>
		public static AudioLoopModeDTO ToDTOMode(AudioLoopMode mode)
		{
			switch (mode)
			{
				case AudioLoopMode.LoopOff:	return AudioLoopModeDTO.alLoopOff;
				case AudioLoopMode.LoopOn:		return AudioLoopModeDTO.alLoopOn;
				case AudioLoopMode.LoopAll:	return AudioLoopModeDTO.alLoopAll;
			}
			return AudioLoopModeDTO.alLoopOff;
		}
	}
}
