/*
 * Audio output device that mirrors the stored audio loop mode as WPF dependency properties. The
 * constructor loads the mode from the display configuration into LoopMode. Each later change to
 * LoopMode runs OnModeChanged, which writes the mode back to the configuration and recomputes
 * LoopAll.
 */
using System.Windows;
using Valdaro.ApplicationFramework;
using Valdaro.CuesNew;
using Valdaro.Interfaces;
using AudioLoopMode = Valdaro.Interfaces.AudioLoopMode;

namespace Valdaro.Output
{
	public class AudioOutput : AudioVideo, IAudioOutput
	{
		private IDisplayConfiguration displayconf;

		public static readonly DependencyProperty LoopAllProperty = DependencyProperty.Register(
			nameof(LoopAll), typeof(bool), typeof(AudioOutput), new PropertyMetadata(false));

		public static readonly DependencyProperty LoopModeProperty = DependencyProperty.Register(
			nameof(LoopMode), typeof(AudioLoopMode), typeof(AudioOutput),
			new PropertyMetadata(AudioLoopMode.LoopOff, OnModeChanged));

		public AudioOutput(ISystemMessages msgs) : base(msgs)
		{
			displayconf = ObjectFactory.DisplayConfigurator();
			// displayconf must be assigned before this line because the change callback uses it.
			// If the stored mode is LoopOff, which equals the default, WPF raises no change, and
			// LoopAll keeps its default of false.
			LoopMode = displayconf.AudioLoop;
		}

		protected override OutputDeviceType OutputType()
		{
			return OutputDeviceType.Audio;
		}

		public bool LoopAll
		{
			get => (bool) GetValue(LoopAllProperty);
			set => SetValue(LoopAllProperty, value);
		}

		public AudioLoopMode LoopMode
		{
			get => (AudioLoopMode) GetValue(LoopModeProperty);
			set => SetValue(LoopModeProperty, value);
		}

		private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((d as AudioOutput))?.PutSetting((AudioLoopMode) e.NewValue);
		}

		private void PutSetting(AudioLoopMode newMode)
		{
			displayconf.AudioLoop = newMode;
			// LoopAll is true only for AudioLoopMode.LoopAll and false for every other mode.
			LoopAll = newMode == AudioLoopMode.LoopAll;
		}
	}
}
