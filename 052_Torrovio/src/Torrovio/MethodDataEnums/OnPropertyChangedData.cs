/*
 * Keys 100 to 103 for value source, dependency property, old value and new value.
 */
namespace Torrovio.MethodDataEnums
{
  public enum OnPropertyChangedData
  {
    PropChange_GetValueFromArgument = 100,
    DependencyProperty = 101,
    OldValue = 102,
    NewValue = 103
  };
}
