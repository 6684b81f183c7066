/*
 * Gets, checks for and stores data by format name.
 */
namespace OpenNETCF.Windows.Forms
{
	public interface IDataObject
	{
		object GetData(string format);
		bool GetDataPresent(string format);
		void SetData(string format, object data);
	}
}
