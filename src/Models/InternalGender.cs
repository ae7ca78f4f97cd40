/*
 * Internal enum with the same names and values as the public Gender.
 */
using System;

namespace SoltaRel.Models
{
	[Windows.Foundation.Metadata.Version(589824u)]
	internal enum InternalGender
	{
		Unknown = -1,
		Female,
		Male
	}
}
