/*
 * Holds a label string and brush as dependency properties for a style or template, plus a
 * read-only HasText flag that is recomputed on every text change. The static constructor registers
 * all three properties and keys the default style to this type.
 */
using AutoMate.TaskBuilder.Controls;
using BelveNex.TaskBuilder.Controls;
using System.Windows;
using System.Windows.Media;

namespace AutoMate.TaskBuilder.Controls
{
    public class WatermarkedTextBox : DelayFocusTextBox
    {
        public static DependencyProperty LabelTextProperty;
        public static DependencyProperty LabelTextColorProperty;
        /// <summary>
        /// The key stays private so only this class can change HasText, while outside code reads it
        /// through the public HasTextProperty taken from the key.
        /// </summary>
        private static DependencyPropertyKey HasTextPropertyKey;
        public static DependencyProperty HasTextProperty;

        static WatermarkedTextBox( )
        {
            LabelTextProperty = DependencyProperty.Register(
                nameof( LabelText ),
                typeof( string ),
                typeof( WatermarkedTextBox ) );

            LabelTextColorProperty = DependencyProperty.Register(
                nameof( LabelTextColor ),
                typeof( Brush ),
                typeof( WatermarkedTextBox ) );

            HasTextPropertyKey = DependencyProperty.RegisterReadOnly(
                nameof( HasText ),
                typeof( bool ),
                typeof( WatermarkedTextBox ),
                new PropertyMetadata( ) );
            HasTextProperty = HasTextPropertyKey.DependencyProperty;

            // Without this, the control would keep the inherited default style instead of a theme
            // style keyed to WatermarkedTextBox.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkedTextBox),
                new FrameworkPropertyMetadata(typeof(WatermarkedTextBox)));
        }

        public WatermarkedTextBox()
        { }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged( e );
            // Runs after the base handler: empty text gives false, "a" gives true.
            HasText = Text.Length > 0;
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public Brush LabelTextColor
        {
            get { return (Brush)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }

        public bool HasText
        {
            get { return (bool)GetValue( HasTextProperty ); }
            // Writes through the key, because SetValue with the public read-only property is
            // rejected.
            private set { SetValue( HasTextPropertyKey, value ); }
        }
    }
}
