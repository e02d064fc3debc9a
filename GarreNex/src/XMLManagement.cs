/*
 * Loads and saves one object of type T as UTF-8 XML, creating a new XmlSerializer on each call.
 * Every read failure is rethrown as a plain Exception that names the path. Saving overwrites the
 * file and only logs failures, so callers of SaveToXML get no error.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace GarreNex
{
	public class XMLManagement<T>
	{

		public static T ReadFromXML(string iPath)
		{
			T val = default(T);

			try
			{
				using (StreamReader textReader = new StreamReader(iPath, Encoding.UTF8))
				{
					XmlSerializer xmlReader = new XmlSerializer(typeof(T));
					val = (T)xmlReader.Deserialize(textReader);
				}
			}
			catch (System.IO.FileNotFoundException e)
			{
				// A missing file and a missing folder give the same message, and the original
				// exception is kept as the inner exception.
				throw new Exception("Could not find : " + iPath, e);
			}
			catch (System.IO.DirectoryNotFoundException e2)
			{
				throw new Exception("Could not find : " + iPath, e2);
			}
			catch (Exception e3)
			{
				throw new Exception("Could not read XML file : " + iPath + "\n" + e3.Message, e3);
			}

			return val;
		}

		public static void SaveToXML(string iPath, T val)
		{
			try
			{
				using (StreamWriter textWriter = new StreamWriter(iPath, false, Encoding.UTF8))
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
					xmlSerializer.Serialize(textWriter, val);
					textWriter.Close();
				}
			}
			catch (Exception e)
			{
				LoggingManager.log.Error("Could not save XML file : " + iPath + "\n" + e.Message, e);
			}
		}
	}
}
