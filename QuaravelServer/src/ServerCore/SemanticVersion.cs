/*
 * Holds a three-part version number and orders versions by major, then minor, then build, so 1.2.9
 * ranks below 1.3.0.
 */
using System;

namespace ServerCore
{
  public class SemanticVersion : IComparable<SemanticVersion>
  {
    public SemanticVersion(int _major, int _minor, int _build)
    {
      Major = _major;
      Minor = _minor;
      Build = _build;
    }

    public SemanticVersion()
    {
      Major = 0;
      Minor = 0;
      Build = 0;
    }

    public int Major;
    public int Minor;
    public int Build;

    public int CompareTo(SemanticVersion other)
    {
      int cmajor = this.Major.CompareTo(other.Major);
      int cminor = this.Minor.CompareTo(other.Minor);
      int cbuild = this.Build.CompareTo(other.Build);
      // All three parts are compared up front, and the first nonzero result decides the order.
      if (cmajor != 0) return cmajor;
      if (cminor != 0) return cminor;
      else return cbuild;
    }
  }
}
