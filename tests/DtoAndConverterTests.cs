/*
 * Checks how MediaDTO derives CueType from its media-type flags, and how DisplayModeConverter and
 * AudioLoopModeConverter translate modes between the DTO enums and the interface enums both ways.
 * The cases show a mapping by whole flag combinations, and the converters fall back to Prep or
 * LoopOff for values they do not map.
 */
using System;
using Valdaro.DTO;
using Valdaro.Interfaces;
using Xunit;
using MT = Valdaro.DTO.MediaDTO.MediaTypeEnum;

namespace Valdaro.Tests
{
	public class DtoAndConverterTests
	{
		/// <summary>
		/// Only the media type matters here; the other constructor values are fixed and only
		/// CueType is read.
		/// </summary>
		static DTOCueType CueTypeOf(uint mediaType)
		{
			return new MediaDTO(1, "x", DateTime.Now, mediaType, 0, 0, 0, 0, 0, 0, 0, 0).CueType;
		}

		/// <summary>
		/// Some cue types come from more than one combination: Text from Overlay with Text or from
		/// Word, Interactive from Picture, Interactive and Sound or from Swf alone.
		/// </summary>
		[Theory]
		[InlineData(MT.Picture | MT.Time | MT.Sound, DTOCueType.Movie)]
		[InlineData(MT.Picture | MT.Interactive | MT.Sound, DTOCueType.Interactive)]
		[InlineData(MT.Picture | MT.Time | MT.Interactive | MT.Sound | MT.Overlay, DTOCueType.PPT)]
		[InlineData(MT.Picture, DTOCueType.Image)]
		[InlineData(MT.Overlay | MT.Text, DTOCueType.Text)]
		[InlineData(MT.Word, DTOCueType.Text)]
		[InlineData(MT.Url, DTOCueType.URL)]
		[InlineData(MT.Sound, DTOCueType.Audio)]
		[InlineData(MT.Excel, DTOCueType.Spreadsheet)]
		[InlineData(MT.Pdf, DTOCueType.PDF)]
		[InlineData(MT.Swf, DTOCueType.Interactive)]
		public void MediaTypeCombinationsMapToTheirCueType(MT mediaType, DTOCueType expected)
		{
			// The enum is cast because CueTypeOf takes the raw uint flag value.
			Assert.Equal(expected, CueTypeOf((uint)mediaType));
		}

		[Theory]
		[InlineData(0x05u)]
		[InlineData(0u)]
		[InlineData(0x08u)]
		[InlineData(0x200u)]
		public void InexactOrUnknownBitsGiveUnknown(uint mediaType)
		{
			// Picture with Container, Uninitialized, Time alone, and a bit the enum lacks.
			Assert.Equal(DTOCueType.Unknown, CueTypeOf(mediaType));
		}

		[Fact]
		public void DisplayModesMapByNameBothWaysAndFallBackToPrep()
		{
			Assert.Equal(DisplayMode.Prep, DisplayModeConverter.FromDTOMode(DisplayModeDTO.Prep));
			Assert.Equal(DisplayMode.DualScreen, DisplayModeConverter.FromDTOMode(DisplayModeDTO.DualDisplay));
			// FromDTOMode also takes the raw uint value.
			Assert.Equal(DisplayMode.FullScreen, DisplayModeConverter.FromDTOMode((uint)DisplayModeDTO.Solo));
			// Two modes at once is no single mode and falls back to Prep, as does the unmapped
			// DisplayMode 7 in the other direction.
			Assert.Equal(DisplayMode.Prep, DisplayModeConverter.FromDTOMode(DisplayModeDTO.Prep | DisplayModeDTO.Solo));
			Assert.Equal(DisplayModeDTO.Prep, DisplayModeConverter.ToDTOMode(DisplayMode.Prep));
			Assert.Equal(DisplayModeDTO.DualDisplay, DisplayModeConverter.ToDTOMode(DisplayMode.DualScreen));
			Assert.Equal(DisplayModeDTO.Solo, DisplayModeConverter.ToDTOMode(DisplayMode.FullScreen));
			Assert.Equal(DisplayModeDTO.Prep, DisplayModeConverter.ToDTOMode((DisplayMode)7));
		}

		[Fact]
		public void AudioLoopModesMapByNameBothWaysAndFallBackToLoopOff()
		{
			Assert.Equal(AudioLoopMode.LoopOff, AudioLoopModeConverter.FromDTOMode(AudioLoopModeDTO.NoLoop));
			Assert.Equal(AudioLoopMode.LoopOn, AudioLoopModeConverter.FromDTOMode(AudioLoopModeDTO.LoopCurrent));
			Assert.Equal(AudioLoopMode.LoopAll, AudioLoopModeConverter.FromDTOMode(AudioLoopModeDTO.LoopAll));
			// An unmapped value such as 9 falls back to LoopOff, and to NoLoop the other way.
			Assert.Equal(AudioLoopMode.LoopOff, AudioLoopModeConverter.FromDTOMode((AudioLoopModeDTO)9));
			Assert.Equal(AudioLoopModeDTO.NoLoop, AudioLoopModeConverter.ToDTOMode(AudioLoopMode.LoopOff));
			Assert.Equal(AudioLoopModeDTO.LoopCurrent, AudioLoopModeConverter.ToDTOMode(AudioLoopMode.LoopOn));
			Assert.Equal(AudioLoopModeDTO.LoopAll, AudioLoopModeConverter.ToDTOMode(AudioLoopMode.LoopAll));
			Assert.Equal(AudioLoopModeDTO.NoLoop, AudioLoopModeConverter.ToDTOMode((AudioLoopMode)9));
		}
	}
}
