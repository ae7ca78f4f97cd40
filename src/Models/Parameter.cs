/*
 * A name and value string pair attached to events; the Activatable attribute makes construction go
 * through IParameterFactory.
 */
using System;
using Windows.Foundation.Metadata;

namespace SoltaRel.Models
{
	[Activatable(typeof(IParameterFactory), 589824u)]
	[Version(589824u)]
	public sealed partial class Parameter : IParameterClass
	{
	}
}
