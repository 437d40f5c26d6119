/*
 * Scintilla helper whose equality is the base class's IsSameHelperFamily check, with hashing left
 * to the base class.
 */
namespace ScintillaNet
{
	public class TopLevelHelper : ScintillaHelperBase
	{
		internal TopLevelHelper(Scintilla scintilla) : base(scintilla)
		{
		}

        public override bool Equals(object obj)
		{
			return base.IsSameHelperFamily(obj);
        }

        public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
