/*
 * Holds the sleep timer settings and four collections of AesStatus as dependency properties for
 * the view's bindings. The sleep hour and minute are strings that default to "00", and the disable
 * flag is a nullable bool that starts as null. The constructor gives the instance fresh
 * collections before the XAML is loaded. A shared text handler strips unwanted characters from a
 * TextBox and pushes the result to its binding source on every change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using JSD60Lib.Model;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for AdvancedUnitSettings.xaml
    /// </summary>
    public partial class AdvancedUnitSettings : UserControl
    {
        /// <summary>
        /// XAML bindings use the registered name "SleepTimerDisable", so keep the string in step
        /// with the CLR property.
        /// </summary>
        public static readonly DependencyProperty SleepTimerDisableProperty =
            DependencyProperty.Register("SleepTimerDisable", typeof(bool?), typeof(AdvancedUnitSettings));
        /// <summary>
        /// The hour and minute are stored as text, not numbers; "00" is the value until a binding
        /// or caller sets another.
        /// </summary>
        public static readonly DependencyProperty SleepTimeoutHourProperty =
            DependencyProperty.Register("SleepTimeoutHour", typeof(string), typeof(AdvancedUnitSettings), new UIPropertyMetadata("00"));
        public static readonly DependencyProperty SleepTimeoutMinuteProperty =
            DependencyProperty.Register("SleepTimeoutMinute", typeof(string), typeof(AdvancedUnitSettings), new UIPropertyMetadata("00"));

        /// <summary>
        /// The default collection instance is created once and shared; the constructor gives each
        /// AdvancedUnitSettings its own collections, so items added to one stay in that one.
        /// </summary>
        public static readonly DependencyProperty AES1StatusColPropertry =
            DependencyProperty.Register("AES1StatusCol", typeof(ObservableCollection<AesStatus>), typeof(AdvancedUnitSettings),new PropertyMetadata(new ObservableCollection<AesStatus>()));
        public static readonly DependencyProperty AES2StatusColPropertry =
            DependencyProperty.Register("AES2StatusCol", typeof(ObservableCollection<AesStatus>), typeof(AdvancedUnitSettings), new PropertyMetadata(new ObservableCollection<AesStatus>())); 
        public static readonly DependencyProperty AES3StatusColPropertry =
            DependencyProperty.Register("AES3StatusCol", typeof(ObservableCollection<AesStatus>), typeof(AdvancedUnitSettings), new PropertyMetadata(new ObservableCollection<AesStatus>()));
        public static readonly DependencyProperty AES4StatusColPropertry =
            DependencyProperty.Register("AES4StatusCol", typeof(ObservableCollection<AesStatus>), typeof(AdvancedUnitSettings), new PropertyMetadata(new ObservableCollection<AesStatus>()));

        public ObservableCollection<AesStatus> AES1StatusCol
        {
            get { return (ObservableCollection<AesStatus>)GetValue(AES1StatusColPropertry); }
            set { SetValue(AES1StatusColPropertry, value); }
        }

        public ObservableCollection<AesStatus> AES2StatusCol
        {
            get { return (ObservableCollection<AesStatus>)GetValue(AES2StatusColPropertry); }
            set { SetValue(AES2StatusColPropertry, value); }
        }
        public ObservableCollection<AesStatus> AES3StatusCol
        {
            get { return (ObservableCollection<AesStatus>)GetValue(AES3StatusColPropertry); }
            set { SetValue(AES3StatusColPropertry, value); }
        }
        public ObservableCollection<AesStatus> AES4StatusCol
        {
            get { return (ObservableCollection<AesStatus>)GetValue(AES4StatusColPropertry); }
            set { SetValue(AES4StatusColPropertry, value); }
        }

        public bool? SleepTimerDisable
        {
            get { return (bool?)GetValue(SleepTimerDisableProperty); }
            set { SetValue(SleepTimerDisableProperty, value); }
        }

        public string SleepTimeoutHour
        {
            get { return (string)GetValue(SleepTimeoutHourProperty); }
            set { SetValue(SleepTimeoutHourProperty, value); }
        }
        public string SleepTimeoutMinute
        {
            get { return (string)GetValue(SleepTimeoutMinuteProperty); }
            set { SetValue(SleepTimeoutMinuteProperty, value); }
        }

        public AdvancedUnitSettings()
        {
            // They are assigned before InitializeComponent, so bindings created while the XAML
            // loads see this instance's collections from the start.
            AES1StatusCol = new ObservableCollection<AesStatus>();
            AES2StatusCol = new ObservableCollection<AesStatus>();
            AES3StatusCol = new ObservableCollection<AesStatus>();
            AES4StatusCol = new ObservableCollection<AesStatus>();
            InitializeComponent();
        }

        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Inside the character class '|' is a literal, so the pattern below removes tabs,
            // vertical bars and slashes. Setting Text can raise TextChanged once more, and that
            // second pass finds nothing left to remove.
            var txtBox = (TextBox)sender;
            // get the current CaretIndex
            var caretIndex = txtBox.SelectionStart;
            // we must not validate allowed pattern at this point so just remove the 
            // chcaracters that we know they will never be anywhere in the string
            txtBox.Text = Regex.Replace(txtBox.Text, @"[\t|/]", "");
            // restore the caret index
            txtBox.SelectionStart = caretIndex;

            //need to update source manually
            BindingExpression be = txtBox.GetBindingExpression(TextBox.TextProperty);
            // By default a TextBox.Text binding pushes to its source only when the box loses
            // focus, so this call sends each filtered change at once. The handler needs Text to be
            // bound, because the expression is used without a null check.
            be.UpdateSource();
        }
    }
}
