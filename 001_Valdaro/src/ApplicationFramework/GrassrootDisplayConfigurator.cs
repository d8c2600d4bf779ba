/*
 * Exposes display mode, dissolve, preview suppression and audio loop mode as properties backed by
 * a settings DTO obtained through TOutputProxy. Each getter fetches the whole settings object and
 * returns one field; the two mode properties are translated between interface enums and DTO values
 * by their converter classes. Nothing is cached here, so every read and write goes through the
 * proxy.
 */
using Valdaro.DTO;
using Valdaro.Interfaces;
using GrassrootConnection;

namespace Valdaro.ApplicationFramework
{
    class GrassrootDisplayConfigurator : IDisplayConfiguration
    {
        public DisplayMode Mode
        {
            get
            {
                OutputSettingsDTO settings = TOutputProxy.GetSettings();

                return DisplayModeConverter.FromDTOMode(settings.DisplayMode);
            }
            set
            {
                // Each setter fetches the current settings before changing one field. PutSettings
                // then sends back the other fields as they were just read.
                var settings = TOutputProxy.GetSettings();
                settings.DisplayMode = DisplayModeConverter.ToDTOMode(value);
                TOutputProxy.PutSettings(settings);
            }
        }

        public bool Dissolve
        {
            get
            {
                var settings = TOutputProxy.GetSettings();
                return settings.Dissolve;
            }
            set
            {
                var settings = TOutputProxy.GetSettings();
                settings.Dissolve = value;
                TOutputProxy.PutSettings(settings);
            }
        }


        public bool SuppressPreview
        {
            get
            {
                var settings = TOutputProxy.GetSettings();
                return settings.SuppressPreview;
            }
            set
            {
                var settings = TOutputProxy.GetSettings();
                settings.SuppressPreview = value;
                TOutputProxy.PutSettings(settings);
            }
        }

        public AudioLoopMode AudioLoop
        {
            get
            {
                var settings = TOutputProxy.GetSettings();

                return AudioLoopModeConverter.FromDTOMode(settings.AudioLoopMode);
            }

            set
            {
                var settings = TOutputProxy.GetSettings();

                // The interface value is converted to its DTO form before it is stored, mirroring
                // the conversion back in the getter.
                settings.AudioLoopMode = AudioLoopModeConverter.ToDTOMode(value);

                TOutputProxy.PutSettings(settings);
            }
        }
    }
}
