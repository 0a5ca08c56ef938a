/*
 * A TextBox subclass adding two dependency properties for a style to bind to: WaterMark text, null
 * by default, and WaterMarkColor, gray by default. The static constructor overrides the default
 * style key so WPF looks up a style keyed to this type instead of the TextBox one.
 */
namespace BIM.CyteTra.Forms
{
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows;

  public class WaterMarkTextBox : TextBox
  {
    static WaterMarkTextBox()
    {
      DefaultStyleKeyProperty.OverrideMetadata( typeof( WaterMarkTextBox ), new FrameworkPropertyMetadata( typeof( WaterMarkTextBox ) ) );
    }
    public static readonly DependencyProperty WaterMarkProperty = DependencyProperty.Register( "WaterMark", typeof( string ), typeof( WaterMarkTextBox ), new PropertyMetadata( null ) );

    public string WaterMark
    {
      // Bindings and styles set WaterMarkProperty directly, not through this wrapper, so logic
      // added to these accessors would be bypassed.
      get { return (string)GetValue( WaterMarkProperty ); }
      set { SetValue( WaterMarkProperty, value ); }
    }
    public static readonly DependencyProperty WaterMarkColorProperty = DependencyProperty.Register( "WaterMarkColor", typeof( SolidColorBrush ), typeof( WaterMarkTextBox ), new PropertyMetadata( Brushes.Gray ) );

    public SolidColorBrush WaterMarkColor
    {
      get { return (SolidColorBrush)GetValue( WaterMarkColorProperty ); }
      set { SetValue( WaterMarkColorProperty, value ); }
    }
  }
}
