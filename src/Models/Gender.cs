/*
 * Gender values passed to SetGender: Unknown is -1, Female 0 and Male 1.
 */
using System;

namespace SoltaRel.Models
{
	[Windows.Foundation.Metadata.Version(589824u)]
	public enum Gender
	{
		Unknown = -1,
		Female,
		Male
	}
}
