using System;
using System.Reflection;
using System.ComponentModel;
using static Weltevio.Xamarin.Base.Common.Global;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            // This must run after `InitializeComponent`, because the labels it writes to are
            // created there and would still be null before it.
            AppBuildVersion();
        }

        public void AppBuildVersion()
        {
            LabelAppVersion.Text = AppVersion.AppVersion;
            LabelAppName.Text = AppName;
            LabelAppCompany.Text = AppCompany;
            LabelAppCopyright.Text = AppCopyright;
            LabelAppDescription.Text = AppDescription;
        }

        public string AppCopyright
        {
            get
            {
                return ((AssemblyCopyrightAttribute)((object[])typeof(AboutPage).GetTypeInfo().Assembly
                                             .GetCustomAttributes(
                                                typeof(AssemblyCopyrightAttribute)))[0])
                                            .Copyright;
            }
        }
        public string AppCompany
        {
            get
            {
                return ((AssemblyCompanyAttribute)((object[])typeof(AboutPage).GetTypeInfo().Assembly
                                             .GetCustomAttributes(
                                                typeof(AssemblyCompanyAttribute)))[0])
                                            .Company;
            }
        }
        public string AppName
        {
            get
            {
                // The product attribute is what the page shows as the app name. Like the other
                // getters, it needs the attribute to be present.
                return ((AssemblyProductAttribute)((object[])typeof(AboutPage).GetTypeInfo().Assembly
                                             .GetCustomAttributes(
                                                typeof(AssemblyProductAttribute)))[0])
                                            .Product;
            }
        }
        public string AppDescription
        {
            get
            {
                return ((AssemblyDescriptionAttribute)((object[])typeof(AboutPage).GetTypeInfo().Assembly
                                             .GetCustomAttributes(
                                                typeof(AssemblyDescriptionAttribute)))[0])
                                            .Description;
            }
        }


    }
}
