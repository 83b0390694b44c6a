/*
 * Declares a list control with two bindable extension points: arbitrary extra content and a
 * collection of extra commands. Each command is a dependency object holding an ICommand, a text
 * label and an image icon, so all three can be set by binding in XAML.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DorroZa.Gui.View.Common
{
    /// <summary>
    /// Interaction logic for CfgNodeList.xaml
    /// </summary>
    public partial class CfgNodeList
    {
        /// <summary>
        /// No default is registered, so AdditionalContent is null until set.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(nameof(AdditionalContent), typeof(object), typeof(CfgNodeList));

        /// <summary>
        /// Registered without a default value; each instance gets its collection in the constructor
        /// instead.
        /// </summary>
        public static readonly DependencyProperty AdditionalCommandsProperty = DependencyProperty.Register(nameof(AdditionalCommands), typeof(ObservableCollection<CfgNodeListCommand>), 
            typeof(CfgNodeList));

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }

        public ObservableCollection<CfgNodeListCommand> AdditionalCommands
        {
            get { return (ObservableCollection<CfgNodeListCommand>)GetValue(AdditionalCommandsProperty); }
            set { SetValue(AdditionalCommandsProperty, value); }
        }

        public CfgNodeList()
        {
            InitializeComponent();
            // Created per instance because a collection given as a registered default would be one
            // object shared by every CfgNodeList.
            AdditionalCommands = new ObservableCollection<CfgNodeListCommand>();
        }
    }

    /// <summary>
    /// Deriving from DependencyObject lets Command, Label and Icon be binding targets when commands
    /// are declared in XAML.
    /// </summary>
    public class CfgNodeListCommand : DependencyObject
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(CfgNodeListCommand));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(CfgNodeListCommand));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(ImageSource), typeof(CfgNodeListCommand));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

    }
}
