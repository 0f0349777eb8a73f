/*
 * Holds one provider's ID, name, place and type; ToString shows "name (type)".
 */
namespace MivoLin.MultiMedia.Wizard
{
	public class GraceNoteProvider
	{
		public string providerID;
		public string providerName;
		public string providerPlace;
		public string providerType;

		public override string ToString()
		{
		    return providerName + " (" + providerType + ")";
		}
	}
}
