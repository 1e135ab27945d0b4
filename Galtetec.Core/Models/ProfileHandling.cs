/*
 * Declares shapes for avatar upload and disk usage, plus a Newtonsoft.Json converter that writes
 * byte arrays as base64 strings.
 */
using Newtonsoft.Json;
using System;

namespace Galtetec.Core.Models
{
	public class DiskSpace
	{
		public int max_size { get; set; }
		public int size { get; set; }
	}

	public class AvatarModel
	{
		public string status { get; set; }
		public string avatar { get; set; }
	}

	public class PostAvatarModel
	{
		public byte[] base64 { get; set; }
		public string token { get; set; }
	}		

	public class BinaryConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// Applies only to the exact byte[] type.
			return objectType == typeof(byte[]);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Writes the whole array as one base64 string value; for example, bytes 0x01 0x02 0x03
			// become "AQID".
			writer.WriteValue(Convert.ToBase64String((byte[])value));
		}
	}
}
