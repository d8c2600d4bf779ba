/*
 * A context menu that reports, through HasRequiredFeatures, whether the configurator's current
 * features meet two dependency properties: one feature that must be present and one that must be
 * absent. The constructor gets the configurator from ObjectFactory and subscribes to
 * FeaturesChanged. It relays each change as a PropertyChanged notification for
 * HasRequiredFeatures, so bindings re-read it. Setting RequiredFeature or RequiredMissingFeature
 * raises no such notification itself. The static constructor keys the default style on this type,
 * so a theme style for it applies.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Valdaro.ApplicationFramework;
using Valdaro.Interfaces;
using System.ComponentModel;
namespace Valdaro.Controls
{
    public class ValdaroFeatureContextMenu : ContextMenu, INotifyPropertyChanged 
    {
        static ValdaroFeatureContextMenu()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ValdaroFeatureContextMenu), new FrameworkPropertyMetadata(typeof(ValdaroFeatureContextMenu)));
        }

        /// <summary>
        /// Set once in the constructor; every feature check goes through it.
        /// </summary>
        private ISystemConfigurator _configurator;

        public ValdaroFeatureContextMenu()
	    {
		    _configurator = ObjectFactory.SystemConfigurator();
            _configurator.FeaturesChanged += new EventHandler(_configurator_FeaturesChanged);
        }

        private void _configurator_FeaturesChanged(object sender, EventArgs e)
        {
            // The new value is not computed here; listeners read HasRequiredFeatures again.
            OnPropertyChanged("HasRequiredFeatures");
        }

        /// <summary>
        /// Feature that must be present; the default None turns this check off.
        /// </summary>
        public ConfigurationFeatures RequiredFeature
        {
            get { return (ConfigurationFeatures)GetValue(RequiredFeatureProperty); }
            set { SetValue(RequiredFeatureProperty, value); }
        }

        public static readonly DependencyProperty RequiredFeatureProperty =
            DependencyProperty.Register("RequiredFeature", typeof(ConfigurationFeatures), typeof(ValdaroFeatureContextMenu), new PropertyMetadata(ConfigurationFeatures.None));

        /// <summary>
        /// Feature that must be absent; the default None turns this check off.
        /// </summary>
        public ConfigurationFeatures RequiredMissingFeature
        {
            get { return (ConfigurationFeatures)GetValue(RequiredMissingFeatureProperty); }
            set { SetValue(RequiredMissingFeatureProperty, value); }
        }

        public static readonly DependencyProperty RequiredMissingFeatureProperty =
            DependencyProperty.Register("RequiredMissingFeature", typeof(ConfigurationFeatures), typeof(ValdaroFeatureContextMenu), (PropertyMetadata)new UIPropertyMetadata(ConfigurationFeatures.None));

        public bool HasRequiredFeatures
        {
            get 
            {
                // Starts true, so with both properties None the menu counts as satisfied. With A
                // required and present, and B forbidden but present, the result is false.
                bool result = true;
                if (RequiredFeature != ConfigurationFeatures.None)
                {
                    result = result && _configurator.HasFeature(RequiredFeature);
                }

                if (RequiredMissingFeature != ConfigurationFeatures.None)
                {
                    result = result && (!_configurator.HasFeature(RequiredMissingFeature));
                }

                return result;
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Backing delegate for PropertyChanged; it is null while nothing is subscribed.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value);
            }
            remove
            {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The check skips raising when there are no subscribers.
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
