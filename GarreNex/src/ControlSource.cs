/*
 * Serves strings from the Control resource set to WPF bindings. ControlSettingExtension builds a
 * one-way binding whose path is an indexer lookup on the shared ControlSource instance, so a key
 * named in markup becomes a call to the indexer. The indexer then fetches that key from the
 * resource manager.
 */
using System.Resources;
using System.Globalization;
using System.Windows.Data;
using System.Text;
using GarreNex.AppResources;

using System.Xml.Serialization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using Microsoft.Lync.Model;

namespace GarreNex
{
    public class ControlSource
    {
        readonly ParentWindow _parentWindow = Switcher.pageSwitcher;
        readonly ResourceManager resManager = AppResources.Control.ResourceManager;
        /// <summary>
        /// An empty culture name gives the invariant culture, so lookups return the neutral
        /// resources whatever the UI language is.
        /// </summary>
        private CultureInfo currentCulture = new CultureInfo("");

        public static ControlSource Instance
        {
            get
            {
                return instance;
            }
        }
        public string this[string key]
        {
            get
            {
                return resManager.GetString(key, currentCulture);
            }
        }

        private static readonly ControlSource instance = new ControlSource();
        public ControlSource()
        {

        }
    }
    public class ControlSettingExtension : Binding
    {
        /// <summary>
        /// Wrapping the name in brackets turns the binding path into an indexer call, so "Title"
        /// reads ControlSource.Instance["Title"].
        /// </summary>
        public ControlSettingExtension(string name) : base("[" + name + "]")
        {
            Mode = BindingMode.OneWay;
            Source = ControlSource.Instance;
        }
    }
}
