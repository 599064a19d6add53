// Stand-in for InfoPath, the host of the PDSSample control: it does the form's part and no more.
// It creates the control, logs on to the server URL and calls the control's methods in the order
// of the input file, one element per call: the element names the method and its content (the
// inner XML, or the text for GetText and GetOutlineCodeValues) is the argument; it prints each answer.
//   InfoPathExample.exe URL INPUTFILE
using System;
using System.Reflection;
using System.Xml;
using InfoPath.Samples;

namespace InfoPathStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			PDSSample control = new PDSSample();
			string logon = control.PDSLogin(args[0]);
			Console.WriteLine("PDSLogin: " + logon);
			if (logon != "0")
				return 1;
			XmlDocument input = new XmlDocument();
			input.Load(args[1]);
			foreach (XmlNode call in input.DocumentElement.SelectNodes("*"))
			{
				MethodInfo method = typeof(PDSSample).GetMethod(call.Name);
				object[] arguments = method.GetParameters().Length == 0 ? new object[0]
					: new object[] { call.Name == "GetText" || call.Name == "GetOutlineCodeValues" ? call.InnerText : call.InnerXml };
				Console.WriteLine(call.Name + ": " + method.Invoke(control, arguments));
			}
			return 0;
		}
	}
}
