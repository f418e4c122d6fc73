using System;
using System.Windows.Markup;

namespace KeyGuard.Localization
{
    /// <summary>
    /// XAML markup extension: language 리소스에서 해당 키를 조회.
    ///
    /// 사용 예:  Text="{lk:Tr Key=window.title}"
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class Tr : MarkupExtension
    {
        /// <summary>
        /// Parameterless constructor for XAML property syntax; the key form is supplied through the
        /// key constructor argument.
        /// </summary>
        public Tr() { }
        public Tr(string key) { Key = key; }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>
        /// Resolved once when XAML loads, so a later language change is not reflected in an
        /// already-built element.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Lang.Get(Key);
        }
    }
}
