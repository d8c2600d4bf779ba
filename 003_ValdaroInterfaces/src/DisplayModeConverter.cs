using Valdaro.DTO;

namespace Valdaro.Interfaces
{
	public class DisplayModeConverter
	{
		/// <summary>
		/// The raw value is cast without a range check; unknown numbers fall back to Prep.
		/// </summary>
		public static DisplayMode FromDTOMode(uint mode)
		{
			return FromDTOMode((DisplayModeDTO)mode);
		}

		/// <summary>
		/// Any value outside the three known members maps to Prep rather than throwing.
		/// </summary>
		public static DisplayMode FromDTOMode(DisplayModeDTO mode)
		{
			switch (mode)
			{
				case DisplayModeDTO.dmPrep:	return DisplayMode.Prep;				
				case DisplayModeDTO.dmDual: return DisplayMode.DualScreen;
				case DisplayModeDTO.dmFull: return DisplayMode.FullScreen;
			}
			return DisplayMode.Prep;
		}

		/// <summary>
		/// Mapping is by name, not by number, so the two enums may differ in numbering.
		/// </summary>
		public static DisplayModeDTO ToDTOMode(DisplayMode mode)
		{
			switch (mode)
			{
				case DisplayMode.Prep:			return DisplayModeDTO.dmPrep;
				case DisplayMode.DualScreen: return DisplayModeDTO.dmDual;
				case DisplayMode.FullScreen: return DisplayModeDTO.dmFull;
			}
			return DisplayModeDTO.dmPrep;
		}
	}
}
