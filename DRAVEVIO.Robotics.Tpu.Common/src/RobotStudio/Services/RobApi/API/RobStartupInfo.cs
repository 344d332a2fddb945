using System;

namespace RobotStudio.Services.RobApi.API
{
  /// <summary>
  /// Two instances are equal when State and Details match, with Details compared ordinally.
  /// </summary>
  public class RobStartupInfo {

    /// <summary>
    /// Robot's startup state.
    /// </summary>
    public RobStartupState State { get;  internal set; }
    
    /// <summary>
    /// More information about startup. It is e.g. the progress in percent if startup state is 'Starting'.
    /// </summary>
    public string Details { get;  internal set; }

    // Default constructor
    public RobStartupInfo()
    {
      // Empty rather than null Details keeps GetHashCode usable.
      State = RobStartupState.Unknown;
      Details = string.Empty;
    }

    public RobStartupInfo(RobStartupState startupState, string startupDetails)
    {
      State = startupState;
      Details = startupDetails;
    }

    // equals operator
    public static bool operator == (RobStartupInfo obj1, RobStartupInfo obj2)
    {
      // compares references
      if (ReferenceEquals(obj1, obj2)) {
        return true;
      }

      // check if any object is null
      if ( ((object)obj1 == null) || ((object)obj2 == null) ) {
        return false;
      }

      // compare strings
      return ( ( obj1.State == obj2.State ) && ( obj1.Details == obj2.Details ) );
    }

    // not equals operator
    public static bool operator !=(RobStartupInfo obj1, RobStartupInfo obj2)
    {
      return !(obj1 == obj2);
    }

    // equals implementation
    public override bool Equals(object obj)
    {
      bool result = false;
      // A null argument or one of another type leaves result false.
      RobStartupInfo argument = obj as RobStartupInfo;
      if (argument != null) {

        // compares references
        if (ReferenceEquals(this, obj)) {
          result = true;
        } else {
          // compare strings
          result = ( ( State == argument.State ) && ( Details == argument.Details ) );
        }
      }

      return result;
    }

    // GetHashCode implementation
    public override int GetHashCode()
    {
      // Both parts hash ordinally, which matches the ordinal string == used for equality, so equal
      // values get equal hashes. Details must be non-null when this runs.
      return State.GetHashCode() ^ Details.GetHashCode(StringComparison.Ordinal);
    }

    public override string ToString()
    {
      return $"State: '{this.State}' | Details: '{this.Details}'";
    }
  }

}
