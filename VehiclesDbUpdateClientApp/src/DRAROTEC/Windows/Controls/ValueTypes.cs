/*
 * Enum with three values, NoNumeric, Integer and Double, numbered 0 to 2.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace DRAROTEC.Windows.Controls {
  public enum ValueTypes {
    NoNumeric = 0,
    Integer = 1,
    Double = 2
  }
}
