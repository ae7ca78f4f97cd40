/*
 * Factory interface behind the Parameter constructor, named by the Activatable attribute on
 * Parameter; CreateParameter takes the same name and value strings.
 */
using System;
using Windows.Foundation.Metadata;

namespace SoltaRel.Models
{
	[ExclusiveTo(typeof(Parameter))]
	[Guid(1049161453u, 32796, 23051, 123, 233, 163, 15, 217, 122, 147, 174)]
	[Version(589824u)]
	internal interface IParameterFactory
	{
		Parameter CreateParameter([global::System.Runtime.InteropServices.In] string name, [global::System.Runtime.InteropServices.In] string paramvalue);
	}
}
