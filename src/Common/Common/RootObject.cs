/*
 * Deserializes a GeoJSON FeatureCollection of parcels with System.Text.Json. Each feature carries
 * a geometry and the block and parcel numbers. Geometry coordinates skip the default mapping and
 * go through CoordinatesConverter. The converter turns the nested number arrays into rings of
 * longitude/latitude vertices and writes them back in the same three-level shape.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Common.Common
{
    /// <summary>TKGM parsel sorgusunun GeoJSON çıktısı (FeatureCollection).</summary>
    public class RootObject
    {
        /// <summary>
        /// Only features are mapped; the serializer skips any other top-level members of the
        /// collection by default.
        /// </summary>
        [JsonPropertyName("features")]
        public List<Feature> Features { get; set; }
    }

    public class Feature
    {
        [JsonPropertyName("geometry")]
        public Geometry Geometry { get; set; }

        [JsonPropertyName("properties")]
        public Properties Properties { get; set; }
    }

    public class Geometry
    {
        /// <summary>"Polygon" vb.</summary>
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("coordinates")]
        public Coordinates Coordinates { get; set; }
    }

    /// <summary>Parselin ada ve parsel numarası.</summary>
    public class Properties
    {
        [JsonPropertyName("adaNo")]
        public string AdaNo { get; set; }

        [JsonPropertyName("parselNo")]
        public string ParselNo { get; set; }
    }

    /// <summary>Çokgenin halkaları: [[[boylam, enlem], ...], ...].</summary>
    [JsonConverter(typeof(CoordinatesConverter))]
    public class Coordinates
    {
        /// <summary>
        /// Starts as an empty list, so Write can iterate it even when nothing was read.
        /// </summary>
        public List<CoordinateGroup> Values { get; set; } = new List<CoordinateGroup>();
    }

    /// <summary>Bir halkanın köşeleri.</summary>
    public class CoordinateGroup
    {
        public List<Coordinate> Values { get; set; } = new List<Coordinate>();
    }

    public class Coordinate
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }

    /// <summary>GeoJSON iç içe sayı dizilerini halka/köşe listelerine okur ve geri yazar.</summary>
    public class CoordinatesConverter : JsonConverter<Coordinates>
    {
        /// <summary>
        /// Called with the reader on the opening bracket of the coordinates. Each nested loop reads
        /// until its matching EndArray, so on return the reader sits on the outermost closing
        /// bracket, as the serializer requires. For example, [[[30.1,40.2],[30.3,40.4]]] yields one
        /// ring with two vertices.
        /// </summary>
        public override Coordinates Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var koordinatlar = new Coordinates();
            if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("Koordinat dizisi bekleniyordu.");
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
            {
                if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("Halka dizisi bekleniyordu.");
                var halka = new CoordinateGroup();
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                {
                    if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("Köşe dizisi bekleniyordu.");
                    var sayilar = new List<double>();
                    // GetDouble throws if an element inside a vertex array is not a number.
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                        sayilar.Add(reader.GetDouble());
                    // A vertex needs at least longitude and latitude. A third value such as height
                    // is read but dropped, and [30.1] alone throws.
                    if (sayilar.Count < 2) throw new JsonException("Köşede boylam ve enlem olmalı.");
                    halka.Values.Add(new Coordinate { Longitude = sayilar[0], Latitude = sayilar[1] });
                }
                koordinatlar.Values.Add(halka);
            }
            return koordinatlar;
        }

        /// <summary>
        /// Writes exactly two numbers per vertex, so a vertex read with three values comes back
        /// with only two.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, Coordinates value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (var halka in value.Values)
            {
                writer.WriteStartArray();
                foreach (var kose in halka.Values)
                {
                    writer.WriteStartArray();
                    writer.WriteNumberValue(kose.Longitude);
                    writer.WriteNumberValue(kose.Latitude);
                    writer.WriteEndArray();
                }
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
        }
    }
}
