/*
 * Hosts a WinD3D control, built from the given EBDB, inside documentViewHost, and sends four
 * button clicks to its SetStanView as the numbers 1 to 4.
 */
using EBCore;
using System.Windows;
using System.Windows.Controls;

namespace EB3D
{
    public partial class View3D : Page
    {
        private EBDB EbDb;
        public WinD3D winD3D = null;

        public View3D(EBDB theDb, string viewName)
        {
            InitializeComponent();
            EbDb = theDb;

            winD3D = new WinD3D(theDb);
            winD3D.Name = viewName;

            // Process-wide SharpDX setting that records live DirectX objects; it is set before the
            // control is attached to the host.
            SharpDX.Configuration.EnableObjectTracking = true;
            documentViewHost.Child = winD3D;

        }

        private void Btn1_Click(object sender, RoutedEventArgs e)
        {
            // Btn1 to Btn4 each pass their own number to SetStanView.
            winD3D.SetStanView(1);
        }

        private void Btn2_Click(object sender, RoutedEventArgs e)
        {
            winD3D.SetStanView(2);
        }

        private void Btn3_Click(object sender, RoutedEventArgs e)
        {
            winD3D.SetStanView(3);
        }

        private void Btn4_Click(object sender, RoutedEventArgs e)
        {
            winD3D.SetStanView(4);
        }

    }
}
