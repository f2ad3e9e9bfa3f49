/*
 * Records one point added to a line being drawn: position, thickness, RGBA color, timestamp and a
 * simple-mode flag, all held as plain floats and a bool. Init fills the fields from a Vector2 and
 * a Color, and GetPoint rebuilds the Vector2. The network pair writes the type and node ID and
 * then these fields. The DataConverter pair writes the base part and then the same fields, and
 * Decode reads them in that order and passes them back through Init.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class TTDrawCommandLineAddPoint : TTDrawCommandBase
{
    public float itsX = 0;
    public float itsY = 0;
    public float itsThickness = 0;
    public float itsColorR = 0;
    public float itsColorG = 0;
    public float itsColorB = 0;
    public float itsColorA = 0;
    public float itsTimeStamp = 0;
    public bool itsSimpleMode;

    public TTDrawCommandLineAddPoint()
    {

    }

    public void Init(System.Guid theNodeID, Vector2 thePoint, float theThickness, Color theColor, float theTimeStamp, bool theSimpleMode)
    {
        SetNodeID(theNodeID);
        itsType = eDrawCommandType.eTTDrawCommandLineAddPoint;
        itsX = thePoint.x;
        itsY = thePoint.y;
        itsThickness = theThickness;
        itsColorR = theColor.r;
        itsColorG = theColor.g;
        itsColorB = theColor.b;
        itsColorA = theColor.a;
        itsTimeStamp = theTimeStamp;
        itsSimpleMode = theSimpleMode;
    }

    public Vector2 GetPoint()
    {
        return new Vector2(itsX, itsY);
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((int)itsType);
        writer.Write(itsNodeID.ToString());
        writer.Write(itsX);
        writer.Write(itsY);
        writer.Write(itsThickness);
        writer.Write(itsColorR);
        writer.Write(itsColorG);
        writer.Write(itsColorB);
        writer.Write(itsColorA);
        writer.Write(itsTimeStamp);
        writer.Write(itsSimpleMode);
    }
    /// <summary>
    /// After the base part, a FileDataConverter receives eight 4-byte floats and a 1-byte bool, 33
    /// bytes per point.
    /// </summary>
    public override byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter converter = theConverter;
        base.GetBytes(theConverter);
        converter.Add(itsX);
        converter.Add(itsY);
        converter.Add(itsThickness);
        converter.Add(itsColorR);
        converter.Add(itsColorG);
        converter.Add(itsColorB);
        converter.Add(itsColorA);
        converter.Add(itsTimeStamp);
        converter.Add(itsSimpleMode);

        return converter.GetBytes();
    }
    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        itsType = (eDrawCommandType)reader.ReadInt32();
        // Here itsNodeID is assigned straight from the string, while Decode goes through SetNodeID
        // with a parsed Guid.
        itsNodeID = reader.ReadString();
        itsX = reader.ReadSingle();
        itsY = reader.ReadSingle();
        itsThickness = reader.ReadSingle();
        itsColorR = reader.ReadSingle();
        itsColorG = reader.ReadSingle();
        itsColorB = reader.ReadSingle();
        itsColorA = reader.ReadSingle();
        itsTimeStamp = reader.ReadSingle();
        itsSimpleMode = reader.ReadBoolean();
    }

    /// <summary>
    /// Reads the node ID string, then x, y, thickness, r, g, b, a, timestamp and the flag,
    /// mirroring GetBytes; reordering either side misaligns every later field.
    /// </summary>
    public static TTDrawCommandLineAddPoint Decode(DataConverter theConverter, int theVersion)
    {
        DataConverter converter = theConverter;
        System.Guid nodeID = new System.Guid(converter.ReadString());
        float x = converter.ReadFloat();
        float y = converter.ReadFloat();
        float thickness = converter.ReadFloat();
        float r = converter.ReadFloat();
        float g = converter.ReadFloat();
        float b = converter.ReadFloat();
        float aa = converter.ReadFloat();
        Color color = new Color(r, g, b, aa);

        float theTimeStamp = converter.ReadFloat();

        bool theSimpleMode = converter.ReadBool();

        TTDrawCommandLineAddPoint data = new TTDrawCommandLineAddPoint();
        data.Init(nodeID, new Vector2(x, y), thickness, color, theTimeStamp, theSimpleMode);
        return data;
    }
}
