/*
 * Marks the end of a line on a node and carries nothing but the node ID. Over the network it
 * writes its type and node ID. Through a DataConverter, GetBytes writes only the base part, and
 * Decode reads back a single node ID string and hands it to Init.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class TTDrawCommandLineFinish : TTDrawCommandBase
{
    public TTDrawCommandLineFinish()
    {
    }

    public void Init(System.Guid theNodeID)
    {
        SetNodeID(theNodeID);
        itsType = eDrawCommandType.eTTDrawCommandLineFinish;
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((int)itsType);
        writer.Write(itsNodeID.ToString());
    }
    public override byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter converter = theConverter;
        base.GetBytes(theConverter);
        return converter.GetBytes();
    }
    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        itsType = (eDrawCommandType)reader.ReadInt32();
        itsNodeID = reader.ReadString();
    }

    public static TTDrawCommandLineFinish Decode(DataConverter theConverter, int theVersion)
    {
        DataConverter converter = theConverter;
        System.Guid nodeID = new System.Guid(converter.ReadString());

        TTDrawCommandLineFinish data = new TTDrawCommandLineFinish();
        data.Init(nodeID);
        return data;
    }
}
