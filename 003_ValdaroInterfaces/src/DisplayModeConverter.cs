/*
 * Translates display modes between the DTO enum and DisplayMode both ways; DualDisplay pairs with
 * DualScreen and Solo with FullScreen, even though the names differ.
 */
using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public class DisplayModeConverter
	{
		public static DisplayMode FromDTOMode(uint mode)
		{
			// The raw number is cast without a range check, so values outside DisplayModeDTO reach
			// the Prep fallback.
			return FromDTOMode((DisplayModeDTO)mode);
		}

		public static DisplayMode FromDTOMode(DisplayModeDTO mode)
		{
			switch (mode)
			{
				case DisplayModeDTO.Prep:	return DisplayMode.Prep;				
				case DisplayModeDTO.DualDisplay: return DisplayMode.DualScreen;
				case DisplayModeDTO.Solo: return DisplayMode.FullScreen;
			}
			return DisplayMode.Prep;
		}

		public static DisplayModeDTO ToDTOMode(DisplayMode mode)
		{
			switch (mode)
			{
				case DisplayMode.Prep:			return DisplayModeDTO.Prep;
				case DisplayMode.DualScreen: return DisplayModeDTO.DualDisplay;
				case DisplayMode.FullScreen: return DisplayModeDTO.Solo;
			}
			return DisplayModeDTO.Prep;
		}
	}
}
