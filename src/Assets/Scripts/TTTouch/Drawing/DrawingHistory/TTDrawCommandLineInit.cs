/*
 * Starts a new line on a node, carrying the layer ID, brush, RGBA color, thickness and whether the
 * line has a start ending. Init fills the fields from a Color, and GetColor rebuilds it. Serialize
 * with Deserialize, and GetBytes with Decode, each write and read these fields in one shared
 * order, and both paths narrow the brush to one byte.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class TTDrawCommandLineInit : TTDrawCommandBase
{
    public System.Guid itsLayerID;
    public TTData.eBrush itsBrush;
    public float itsR = 0;
    public float itsG = 0;
    public float itsB = 0;
    public float itsA = 0;
    public float itsThickness = 0;

    public bool itsHasStartEnding;

    public TTDrawCommandLineInit()
    {
    }

    public Color GetColor()
    {
        return new Color(itsR, itsG, itsB, itsA);
    }

    public void Init(System.Guid theNodeID, System.Guid theLayerID, TTData.eBrush theBrush, Color theColor, float theThickness, bool theHasStartEnding)
    {
        SetNodeID(theNodeID);
        itsType = eDrawCommandType.eTTDrawCommandLineInit;
        itsLayerID = theLayerID;
        itsBrush = theBrush;
        itsR = theColor.r;
        itsG = theColor.g;
        itsB = theColor.b;
        itsA = theColor.a;
        itsThickness = theThickness;
        itsHasStartEnding = theHasStartEnding;
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((int)itsType);
        writer.Write(itsNodeID.ToString());
        writer.Write(itsLayerID.ToString());
        // The brush is cast to a byte on both paths, so only enum values from 0 to 255 come back
        // unchanged.
        writer.Write((byte)itsBrush);
        writer.Write(itsR);
        writer.Write(itsG);
        writer.Write(itsB);
        writer.Write(itsA);
        writer.Write(itsThickness);
        writer.Write(itsHasStartEnding);
    }
    public override byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter converter = theConverter;
        base.GetBytes(theConverter);
        // With a FileDataConverter the layer ID costs 76 bytes (a 4-byte prefix plus the 36 UTF-16
        // chars of the default Guid string). One brush byte, 20 bytes of floats and one bool byte
        // follow.
        converter.Add(itsLayerID.ToString());
        converter.Add((byte)itsBrush);
        converter.Add(itsR);
        converter.Add(itsG);
        converter.Add(itsB);
        converter.Add(itsA);
        converter.Add(itsThickness);
        converter.Add(itsHasStartEnding);

        return converter.GetBytes();
    }
    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        itsType = (eDrawCommandType)reader.ReadInt32();
        itsNodeID = reader.ReadString();
        itsLayerID = new System.Guid(reader.ReadString());
        itsBrush = (TTData.eBrush)reader.ReadByte();
        itsR = reader.ReadSingle();
        itsG = reader.ReadSingle();
        itsB = reader.ReadSingle();
        itsA = reader.ReadSingle();
        itsThickness = reader.ReadSingle();

        itsHasStartEnding = reader.ReadBoolean();
    }

    public static TTDrawCommandLineInit Decode(DataConverter theConverter, int theVersion)
    {
        DataConverter converter = theConverter;

        // The node ID comes first and the layer ID second; both are parsed as Guid strings and
        // throw on malformed input.
        System.Guid nodeID = new System.Guid(converter.ReadString());
        System.Guid layerID = new System.Guid(converter.ReadString());
        TTData.eBrush brush = (TTData.eBrush)converter.ReadByte();
        float r = converter.ReadFloat();
        float g = converter.ReadFloat();
        float b = converter.ReadFloat();
        float aa = converter.ReadFloat();
        Color color = new Color(r, g, b, aa);

        float thickness = converter.ReadFloat();
        bool theHasStartEnding = converter.ReadBool();

        TTDrawCommandLineInit data = new TTDrawCommandLineInit();
        data.Init(nodeID, layerID, brush, color, thickness, theHasStartEnding);
        return data;
    }
}
