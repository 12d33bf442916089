/*
 * Reads typed values from a list of fields that has already been parsed. Each helper starts at a
 * field index and returns the index just after the fields it used, so calls can be chained to walk
 * a row from left to right. Float-based reads use the invariant culture. Overloads without a
 * default throw on text they cannot parse. Overloads with a default use the default instead. An
 * index past the end of the list throws ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Mighty.Tools.Utils
{
	/// <summary>
	/// 各种原型值类型的CSV登记辅助方法
	/// </summary>
	public static class CsvValueReader 
	{
		public static int ReadString( List< string > line, int position, out string value )
		{
			value = line[ position ];
			return position + 1;
		}

		public static int ReadInteger( List< string > line, int position, out int value )
		{
			value = int.Parse( line[ position ] );
			return position + 1;
		}

		public static int ReadInteger( List< string > line, int position, out int value, int defaultValue )
		{
			if( !int.TryParse( line[ position ], out value ) )
			{
				value = defaultValue;
			}
			return position + 1;
		}

		/// <summary>
		/// ReadFloat parses with the invariant culture, so the decimal separator is a dot
		/// regardless of the machine's settings.
		/// </summary>
		public static int ReadFloat( List< string > line, int position, out float value )
		{
			value = float.Parse( line[ position ], CultureInfo.InvariantCulture );
			return position + 1;
		}

		public static int ReadFloat( List< string > line, int position, out float value, float defaultValue )
		{
			// These are the same number styles float.Parse uses by default, so "1,234.5" reads as
			// 1234.5. The only difference from ReadFloat is the fallback to the default value.
			if( !float.TryParse( line[ position ], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value ) )
			{
				value = defaultValue;
			}
			return position + 1;
		}

		public static int ReadBoolean( List< string > line, int position, out bool value )
		{
			// bool.Parse accepts "true" or "false" in any letter case. Text such as "1" or "yes"
			// throws a FormatException.
			value = bool.Parse( line[ position ] );
			return position + 1;
		}

		public static int ReadBoolean( List< string > line, int position, out bool value, bool defaultValue )
		{
			if( !bool.TryParse( line[ position ], out value ) )
			{
				value = defaultValue;
			}
			return position + 1;
		}

		public static int ReadVector2( List< string > line, int position, out Vector2 value )
		{
			// This reads two consecutive fields as x and y. Starting at position 3, it reads
			// fields 3 and 4 and returns 5.
			var result = new Vector2( float.Parse( line[ position ], CultureInfo.InvariantCulture ), float.Parse( line[ position + 1 ], CultureInfo.InvariantCulture ) );
			value = result;
			return position + 2;
		}

		public static int ReadVector3( List< string > line, int position, out Vector3 value )
		{
			var result = new Vector3( float.Parse( line[ position ], CultureInfo.InvariantCulture ), float.Parse( line[ position + 1 ], CultureInfo.InvariantCulture ), float.Parse( line[ position + 2 ], CultureInfo.InvariantCulture ) );
			value = result;
			return position + 3;
		}

		public static int ReadVector4( List< string > line, int position, out Vector4 value )
		{
			var result = new Vector4( float.Parse( line[ position ], CultureInfo.InvariantCulture ), float.Parse( line[ position + 1 ], CultureInfo.InvariantCulture ), float.Parse( line[ position + 2 ], CultureInfo.InvariantCulture ), float.Parse( line[ position + 3 ], CultureInfo.InvariantCulture ) );
			value = result;
			return position + 4;
		}

		public static int ReadQuaternion( List< string > line, int position, out Quaternion value )
		{
			// The four fields are read in x, y, z, w order.
			var result = new Quaternion( float.Parse( line[ position ], CultureInfo.InvariantCulture ), 
										 float.Parse( line[ position + 1 ], CultureInfo.InvariantCulture ), 
										 float.Parse( line[ position + 2 ], CultureInfo.InvariantCulture ), 
										 float.Parse( line[ position + 3 ], CultureInfo.InvariantCulture ) );
			value = result;
			return position + 4;
		}

		public static int ReadCosmosQuaternion( List< string > line, int position, out Quaternion value )
		{
			// The fields are reordered. With fields f0 to f3, the result is x = f1, y = -f3, z =
			// f2 and w = f0, so the first field is w, and y and z swap places with the sign
			// flipped.
			var result = new Quaternion( float.Parse( line[ position + 1 ], CultureInfo.InvariantCulture ), 
										-float.Parse( line[ position + 3 ], CultureInfo.InvariantCulture ), 
										 float.Parse( line[ position + 2 ], CultureInfo.InvariantCulture ), 
										 float.Parse( line[ position ], CultureInfo.InvariantCulture ) );
			value = result;
			return position + 4;
		}
	}
}
