using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace synotro.Voice2Text.TemplateSelectors
{
    /// <summary>
    /// Picks the menu item template by item type. Glyph and image items get the templates set on
    /// this selector; anything else falls back to the base selector.
    /// </summary>
    public class MenuItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GlyphDataTemplate
        {
            get;
            set;
        }

        public DataTemplate ImageDataTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is HamburgerMenuGlyphItem)
            {
                // Selects the DataTemplate for menu glyph items.
                return this.GlyphDataTemplate;
            }
            else if (item is HamburgerMenuImageItem)
            {
                // Selects the DataTemplate for menu image items.
                return this.ImageDataTemplate;
            }

            // Selects the DataTemplate for the menu items.
            return base.SelectTemplate(item, container);
        }
    }
}
