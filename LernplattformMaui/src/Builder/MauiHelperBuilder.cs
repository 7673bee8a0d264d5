/*
 * Collects registrations into a MauiHelperData and mirrors them into the MAUI app builder. Each
 * service is added both to the MAUI dependency-injection container, as a factory that forwards to
 * Helper.Context.GetService, and to the base registry. Style resources are parsed as XAML into
 * per-group ResourceDictionaries, and their colours are copied into the colour map. Fonts go to
 * ConfigureFonts. Build installs a MauiHelper over the same Data object and starts preloading
 * services, so all registrations have to be made before Build.
 */
using Lernplattform.Core;
using Lernplattform.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Plugin.InAppBilling;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Lernplattform.Maui.Builder
{
    /// <summary>
    /// Holds the maps MauiHelper reads: MauiImageMap is keyed by the combined hash of image name
    /// and group, MauiResourceMap by group.
    /// </summary>
    public class MauiHelperData : HelperData
    {
        
        public MauiAppBuilder? PlattformBuilder;
        public ConcurrentDictionary<int, string> MauiImageMap = new ConcurrentDictionary<int, string>();
        public ConcurrentDictionary<GruppenKenzeichen, ResourceDictionary> MauiResourceMap = new ConcurrentDictionary<GruppenKenzeichen, ResourceDictionary>();

        public MauiHelperData()
        {
            
        }
    }

    public class MauiHelperBuilder : HelperBuilder<MauiHelperData>, IMauiHelperBuilder
    {
        public MauiHelperBuilder(MauiAppBuilder mauiAppBuilder) : base()
        {
            this.Data.PlattformBuilder = mauiAppBuilder;
        }

        public MauiAppBuilder? GetMauiAppBuilder()
        { return Data.PlattformBuilder; }

        public override void AddService<InterfaceType, ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default, ServiceType serviceType = ServiceType.Singleton)
        {
            // The MAUI container does not create the instance itself; its factory asks the helper
            // registry. Singleton maps to Singleton and every other ServiceType to Transient. With
            // no MAUI builder only the base registration happens.
            this.Data.PlattformBuilder?.Services.Add(new ServiceDescriptor(typeof(InterfaceType), x => Helper.Context.GetService(typeof(InterfaceType)), serviceType == ServiceType.Singleton ? Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton : Microsoft.Extensions.DependencyInjection.ServiceLifetime.Transient));
            base.AddService<InterfaceType, ClassType>(gruppenKenzeichen, serviceType);
        }

        public override void AddService<ClassType>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default, ServiceType serviceType = ServiceType.Singleton)
        {
            this.Data.PlattformBuilder?.Services.Add(new ServiceDescriptor(typeof(ClassType), x => Helper.Context.GetService(typeof(ClassType)), serviceType == ServiceType.Singleton ? Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton : Microsoft.Extensions.DependencyInjection.ServiceLifetime.Transient));
            base.AddService<ClassType>(gruppenKenzeichen, serviceType);
        }

        public override void AddResource(ResourcenType resourcenType, string location, Assembly assembly, string? name = null, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default)
        {
            // The group's dictionary is created on first use, and later style files for the same
            // group are merged into it.
            if (resourcenType == ResourcenType.Style)
            {
                try
                {
                    if (!Data.MauiResourceMap.ContainsKey(gruppenKenzeichen))
                    {
                        Data.MauiResourceMap[gruppenKenzeichen] = new ResourceDictionary();
                    }

                    string content;
                    using (Stream? stream = assembly.GetManifestResourceStream(location))
                    {
                        if (stream == null)
                        {
                            throw new FileNotFoundException($"Resource at {location} not found");
                        }
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            content = reader.ReadToEnd();
                        }
                    }

                    // Entry count before loading, so only the newly loaded entries are scanned;
                    // e.g. 3 entries before and 5 after checks indices 3 and 4.
                    int beforeCount = Data.MauiResourceMap[gruppenKenzeichen].Count;

                    Data.MauiResourceMap[gruppenKenzeichen].LoadFromXaml(content);

                    var list = Data.MauiResourceMap[gruppenKenzeichen].ToList();

                    // This assumes ToList keeps insertion order, so index beforeCount and later
                    // are the new entries. Every colour found is registered under the group
                    // being loaded.
                    for (; beforeCount < Data.MauiResourceMap[gruppenKenzeichen].Count; beforeCount++)
                    {
                        if (list[beforeCount].Value is Color c)
                        {
                            // Calls the base AddColor, not the override below, so the colour is
                            // not added a second time to the dictionary it came from.
                            base.AddColor(list[beforeCount].Key, c.ToArgbHex(), gruppenKenzeichen);
                        }
                    }
                }
                catch { }
            }
            else if (resourcenType == ResourcenType.Font)
            {
                Data.PlattformBuilder?.ConfigureFonts(fontAction =>
                {
                    fontAction.AddEmbeddedResourceFont(assembly, location, name);
                });
            }
            // Every resource type, including Style and Font, is also passed to the base
            // registration.
            base.AddResource(resourcenType, location, assembly, name, gruppenKenzeichen);
        }

        public override void AddColor(string colorKey, string color, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default)
        {
            // An invalid colour is only logged; Color.FromArgb below still receives the string.
            if (!ColorValidate().Match(color).Success)
            {
                System.Console.WriteLine("Color is invalid, does not match with regex");
            }

            if (!Data.MauiResourceMap.ContainsKey(gruppenKenzeichen))
            {
                Data.MauiResourceMap[gruppenKenzeichen] = new ResourceDictionary();
            }
            Data.MauiResourceMap[gruppenKenzeichen].Add(colorKey, Color.FromArgb(color));
            // Assignment overwrites an earlier entry with the same key and group.
            Data.ColorMap[HashCode.Combine(colorKey, gruppenKenzeichen)] = new ColorInfo { GruppenKenzeichen = gruppenKenzeichen, ColorKey = colorKey, HexColor = color };
        }

        public void AddMauiFont(string filename, string name)
        {
            Data.PlattformBuilder?.ConfigureFonts(fonts =>
            {
                fonts.AddFont(filename, name);
            });
        }

        /// <summary>
        /// Stores the lowercased group name, an underscore and the image name, e.g. "logo.png" in
        /// Default becomes "default_logo.png".
        /// </summary>
        public void AddMauiImage(string imageNameWithoutGZ, GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default)
        {
            int hashcode = HashCode.Combine(imageNameWithoutGZ.GetHashCode(), gruppenKenzeichen.GetHashCode());
            Data.MauiImageMap[hashcode] = Enum.GetName(gruppenKenzeichen)?.ToLower() + "_" + imageNameWithoutGZ;
        }

        public void AddView<TView, TViewModel>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default) where TView : Element, IBasePage where TViewModel : BaseViewModel
        {
            // Page and viewmodel are registered as transient, separately, and are combined only
            // when GetPage binds them.
            this.AddService<TView, TView>(gruppenKenzeichen, ServiceType.Transient);
            this.AddService<TViewModel, TViewModel>(gruppenKenzeichen, ServiceType.Transient);
        }

        public void AddView<TView>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default) where TView : Element
        {
            this.AddService<TView, TView>(gruppenKenzeichen, ServiceType.Transient);
        }

        public void AddPopupView<TPopupView, TPopupViewModel>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default) where TPopupView : BasePopup where TPopupViewModel : BaseViewModel
        {
            this.AddService<TPopupView, TPopupView>(gruppenKenzeichen, ServiceType.Transient);
            this.AddService<TPopupViewModel, TPopupViewModel>(gruppenKenzeichen, ServiceType.Transient);
        }

        public void AddPopupView<TPopupView>(GruppenKenzeichen gruppenKenzeichen = GruppenKenzeichen.Default) where TPopupView : BasePopup
        {
            this.AddService<TPopupView, TPopupView>(gruppenKenzeichen, ServiceType.Transient);
        }

        /// <summary>
        /// The helper is set before preloading, because PreloadServices is called through
        /// Helper.Context. The preload task is not awaited, so Build returns at once and errors in
        /// that task are not seen here.
        /// </summary>
        public override void Build()
        {
            Helper.SetHelper(new MauiHelper(this.Data));
            Helper.Context.PreloadServices().ConfigureAwait(false);
        }
    }
}
