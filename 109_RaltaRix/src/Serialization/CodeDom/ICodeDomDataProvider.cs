/*
 * Declares a contract for objects that keep CodeDom data as a string and can serialize it on
 * request.
 */
namespace RaltaRix.Serialization.CodeDom
{
	public interface ICodeDomDataProvider
	{
		string CodeDomData { get; set; }
		string SerializeCodeDomData();
	}
}
