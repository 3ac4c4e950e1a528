/*
 * Registers implicit data templates so that WPF shows a given view for a given view-model type.
 * CreateTemplate builds the template from generated XAML, and RegisterTemplate adds it to the
 * application's resources under its DataTemplateKey. RegisterTemplate reads Application.Current,
 * so it must run after a WPF Application exists.
 */
using Publisher.Infrastructure.Helpers;
using System;
using System.Windows;
using System.Windows.Markup;

namespace Publisher.Infrastructure.Manager
{
    public static class DataTemplateManager
    {
        public static void RegisterTemplate(Type viewModelType, Type viewType)
        {
            var dataTemplate = CreateTemplate(viewModelType, viewType);
            var key = dataTemplate.DataTemplateKey;
            // Only the first registration per view-model type is kept; registering the same view
            // model with another view later is ignored.
            if (!Application.Current.Resources.Contains(key))
            {
                Application.Current.Resources.Add(key, dataTemplate);
            }
        }
        private static DataTemplate CreateTemplate(Type viewModelType, Type viewType)
        {
            // Doubled braces survive string.Format as single braces: MainViewModel and MainView
            // give <DataTemplate DataType="{x:Type vm:MainViewModel}"><v:MainView
            // /></DataTemplate>.
            var templateXaml = string.Format(
                "<DataTemplate DataType=\"{{x:Type vm:{0}}}\">" +
                "<v:{1} />" +
                "</DataTemplate>",
                viewModelType.Name,
                viewType.Name,
                viewModelType.Namespace,
                viewType.Namespace);

            var context = new ParserContext();
            context.XamlTypeMapper = new XamlTypeMapper(new string[0]);
            // The vm and v prefixes resolve to each type's CLR namespace and assembly, and the
            // XmlnsDictionary entries below map each prefix to the name the type mapper
            // registered.
            context.XamlTypeMapper.AddMappingProcessingInstruction("vm", viewModelType.Namespace, viewModelType.Assembly.FullName);
            context.XamlTypeMapper.AddMappingProcessingInstruction("v", viewType.Namespace, viewType.Assembly.FullName);
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("vm", "vm");
            context.XmlnsDictionary.Add("v", "v");

            var template = (DataTemplate)XamlReader.Parse(templateXaml, context);
            return template;
        }
    }
}
