using System.Windows;

namespace Utility.Views.Windows
{
    /// <summary>
    /// Modal error message with a close button. Callers set the texts in an object initializer after
    /// construction, so they are dependency properties: the bindings follow them.
    /// </summary>
    public partial class SimpleErrorDialog : Window
    {
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(SimpleErrorDialog), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorMessageDetailProperty =
            DependencyProperty.Register(nameof(ErrorMessageDetail), typeof(string), typeof(SimpleErrorDialog), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CloseButtonTextProperty =
            DependencyProperty.Register(nameof(CloseButtonText), typeof(string), typeof(SimpleErrorDialog), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ShowAdditionalFieldProperty =
            DependencyProperty.Register(nameof(ShowAdditionalField), typeof(bool), typeof(SimpleErrorDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty AdditionalField1Property =
            DependencyProperty.Register(nameof(AdditionalField1), typeof(string), typeof(SimpleErrorDialog), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AdditionalField2Property =
            DependencyProperty.Register(nameof(AdditionalField2), typeof(string), typeof(SimpleErrorDialog), new PropertyMetadata(string.Empty));

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public string ErrorMessageDetail
        {
            get => (string)GetValue(ErrorMessageDetailProperty);
            set => SetValue(ErrorMessageDetailProperty, value);
        }

        public string CloseButtonText
        {
            get => (string)GetValue(CloseButtonTextProperty);
            set => SetValue(CloseButtonTextProperty, value);
        }

        public bool ShowAdditionalField
        {
            get => (bool)GetValue(ShowAdditionalFieldProperty);
            set => SetValue(ShowAdditionalFieldProperty, value);
        }

        public string AdditionalField1
        {
            get => (string)GetValue(AdditionalField1Property);
            set => SetValue(AdditionalField1Property, value);
        }

        public string AdditionalField2
        {
            get => (string)GetValue(AdditionalField2Property);
            set => SetValue(AdditionalField2Property, value);
        }

        public SimpleErrorDialog()
        {
            DataContext = this;
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
