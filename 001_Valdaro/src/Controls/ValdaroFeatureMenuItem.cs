/*
 * Lets a menu item state which configuration features must be on, and which must be off, for it to
 * apply, and exposes the result as the bindable HasRequiredFeatures. Each instance gets a
 * configurator from ObjectFactory in its constructor and listens to that configurator's
 * FeaturesChanged event. On each event it raises PropertyChanged for HasRequiredFeatures, so a
 * style or binding reads the getter again, and the getter asks the configurator afresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Valdaro.Interfaces;
using Valdaro.ApplicationFramework;

namespace Valdaro.Controls
{
    /// <summary>
    /// Menu item that reports through HasRequiredFeatures whether the configurator's current
    /// features permit it. This class never changes its own Visibility.
    /// </summary>
    public class ValdaroFeatureMenuItem : MenuItem, INotifyPropertyChanged
    {
        private ISystemConfigurator _configurator;
        /// <summary>
        /// None, the default, means no feature is needed; the HasRequiredFeatures getter then skips
        /// this test.
        /// </summary>
        public static readonly DependencyProperty RequiredFeatureProperty
            = DependencyProperty.Register("RequiredFeature", typeof(ConfigurationFeatures), typeof(ValdaroFeatureMenuItem),
            new PropertyMetadata(ConfigurationFeatures.None));

        /// <summary>
        /// A feature named here must be absent for the item to qualify; None skips the test.
        /// </summary>
        public static readonly DependencyProperty RequiredMissingFeatureProperty
            = DependencyProperty.Register("RequiredMissingFeature", typeof(ConfigurationFeatures), typeof(ValdaroFeatureMenuItem),
            new UIPropertyMetadata(ConfigurationFeatures.None));

        static ValdaroFeatureMenuItem()
        {
            // Points the default style key at this type, so the style for it in
            // Themes/Generic.xaml applies instead of MenuItem's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValdaroFeatureMenuItem), new FrameworkPropertyMetadata(typeof(ValdaroFeatureMenuItem)));
        }

        public ValdaroFeatureMenuItem()
        {
            _configurator = ObjectFactory.SystemConfigurator();
            // The subscription is made once per instance, at construction, before any property is
            // set.
            _configurator.FeaturesChanged += new EventHandler(_configurator_FeaturesChanged);
        }

        void _configurator_FeaturesChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("HasRequiredFeatures");
        }


        public ConfigurationFeatures RequiredFeature
        {
            get { return (ConfigurationFeatures)GetValue(RequiredFeatureProperty); }
            set { SetValue(RequiredFeatureProperty, value); }
        }

        public ConfigurationFeatures RequiredMissingFeature
        {
            get { return (ConfigurationFeatures)GetValue(RequiredMissingFeatureProperty); }
            set { SetValue(RequiredMissingFeatureProperty, value); }
        }

        public bool HasRequiredFeatures
        {
            // Starts true and ANDs in each test whose property is not None. For RequiredFeature=A
            // and RequiredMissingFeature=B it is true only when the configurator has A and lacks
            // B; with both None it is true. Setting either property raises no change notice for
            // this value; only FeaturesChanged does.
            get
            {
                bool retVal = true;
                if (this.RequiredFeature != ConfigurationFeatures.None)
                {
                    retVal &= _configurator.HasFeature(RequiredFeature);
                }
                if (this.RequiredMissingFeature != ConfigurationFeatures.None)
                {
                    retVal &= !_configurator.HasFeature(RequiredMissingFeature);
                }

                return retVal;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property on the object is changed, to notify the UI.
        /// </summary>
        /// <param name="propertyName">Name of the property that was changed.</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }//end-class
}//end-namespace
