/*
 * Window that only loads its XAML layout, without further logic.
 */
using System.Windows;
namespace Pen_Paper_Main
{
    public partial class SitzungVerwalten : Window
    {
        public SitzungVerwalten()
        {
            InitializeComponent();
        }
    }
}
