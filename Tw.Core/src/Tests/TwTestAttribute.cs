/*
 * Marker attribute for classes, at most once per class, and not inherited.
 */
using System;

namespace RaldaRix.Core.Tests
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public class TwTestAttribute : Attribute
  {
    public TwTestAttribute()
    {
    }
  }
}
