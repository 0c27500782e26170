/*
 * A Metro-styled message window that uses the application's resources, closes itself when a
 * closeable data context requests it, and sizes and places itself over its owner each time it is
 * activated.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace WpfComponents.BaseWpfDecorators
{
    public partial class MessageWindow : MahApps.Metro.Controls.MetroWindow
    {
        public MessageWindow()
        {
     

            InitializeComponent();
         
            this.Resources = Application.Current.Resources;

            // Closable 
            this.Loaded += (s, e) =>
            {
                // Subscribed on Loaded rather than in the constructor, so that a DataContext
                // assigned after construction is the one that gets hooked.
                if (this.DataContext is IiCloseable)
                    (this.DataContext as IiCloseable).RequestClose += (_, __) => { this.Close(); };
            };

            // The title bar's close button and Alt+F4 bypass the view model's commands, so the
            // main window that the view model dimmed and made unfocusable is restored here too.
            this.Closed += (s, e) =>
            {
                Application.Current.MainWindow.Opacity = 1;
                Application.Current.MainWindow.Focusable = true;
            };
        }


        protected override void OnActivated(EventArgs e)
        {
            if(this.Owner != null) 
            { 
                // When the owner is maximized, the position comes from a MessageWindowViewModel
                // data context; without one, the cast yields null and reading Top throws.
                // Otherwise an owner at Left 200, Top 100 and Width 800 places the window at 201,
                // 130 with a width of 798.
                if(this.Owner.WindowState == WindowState.Maximized)
                {
                    this.Width = this.Owner.ActualWidth - 16;
                    this.Top = (this.DataContext as MessageWindowViewModel).Top;
                    this.Left = (this.DataContext as MessageWindowViewModel).Left;

                }
                else
                {
                    this.Left = this.Owner.Left + 1;
                    this.Top = this.Owner.Top + 30;
                    this.Width = this.Owner.Width - 2;
                }


               
            }
           
            base.OnActivated(e);
        }

       
    }


}
