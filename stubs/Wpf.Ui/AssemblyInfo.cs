// Stand-in for the WPF-UI package (not served by the registry here): maps its XAML namespace.
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
