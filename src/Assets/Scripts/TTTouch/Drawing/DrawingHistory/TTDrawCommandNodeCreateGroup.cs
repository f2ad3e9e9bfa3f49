/*
 * Creates a group node that holds other nodes, adding a favourite flag and an array of sub-object
 * GUIDs to a node create command's position, scale, rotation, depth, alpha and animation speed.
 * Init chains to the inherited Init and then overrides the command type. Serialize and Deserialize
 * handle the base part, then the type, three IDs and the fields. GetBytes instead writes the type
 * as one byte and every field itself, and Decode reads from the node ID onward. The sub-objects go
 * out as a count followed by one Guid string each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class TTDrawCommandNodeCreateGroup : TTDrawCommandNodeCreate
{
    public System.Guid[] itsSubObjects;
    public bool itsIsFavourite;

    public TTDrawCommandNodeCreateGroup()
    {
    }

    public void Init(System.Guid theNodeID, System.Guid theRecordingNodeID, System.Guid theAnimationsNodeID, bool theIsFavourite, Vector3 thePosition, float theScale, Quaternion theRotation, float theDepth, float theAlpha, float theAnimationSpeed, System.Guid[] theSubObjects)
    {
        Init(theNodeID, theRecordingNodeID, theAnimationsNodeID, thePosition, theScale, theRotation, theDepth, theAlpha, theAnimationSpeed);
        // Set after the inherited Init call, so the group type is the one that stays on the
        // command.
        itsType = eDrawCommandType.eTTDrawCommandNodeCreateGroup;
        itsSubObjects = theSubObjects;
        itsIsFavourite = theIsFavourite;
    }
    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((int)itsType);
        writer.Write(itsNodeID);
        writer.Write(itsRecordingNodeID);
        writer.Write(itsAnimationsNodeID);
        writer.Write(itsIsFavourite);
        writer.Write(itsPositionX);
        writer.Write(itsPositionY);
        writer.Write(itsPositionZ);
        writer.Write(itsScale);
        writer.Write(itsRotation.x);
        writer.Write(itsRotation.y);
        writer.Write(itsRotation.z);
        writer.Write(itsRotation.w);
        writer.Write(itsDepth);
        writer.Write(itsAlpha);
        writer.Write(itsAnimationSpeed);
        writer.Write(itsSubObjects.Length);

        for (int i = 0; i < itsSubObjects.Length; i++)
        {
            writer.Write(itsSubObjects[i].ToString());
        }
    }

    public override byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter converter = theConverter;
        // This skips base.GetBytes and writes the type as a single byte first. Decode does not
        // read that byte, so the caller must consume it before calling Decode.
        converter.Add((byte)itsType);

        // Decode reads these three IDs back with ReadString, in this same order.
        converter.Add(itsNodeID);
        converter.Add(itsRecordingNodeID);
        converter.Add(itsAnimationsNodeID);
        converter.Add(itsIsFavourite);
        converter.Add(itsPositionX);
        converter.Add(itsPositionY);
        converter.Add(itsPositionZ);
        converter.Add(itsScale);
        converter.Add(itsRotation.x);
        converter.Add(itsRotation.y);
        converter.Add(itsRotation.z);
        converter.Add(itsRotation.w);
        converter.Add(itsDepth);
        converter.Add(itsAlpha);
        converter.Add(itsAnimationSpeed);
        // The count comes before the GUIDs so Decode knows how many strings to read; for example,
        // two sub-objects give the int 2 and then two 76-byte strings through a FileDataConverter.
        converter.Add(itsSubObjects.Length);
        for (int i = 0; i < itsSubObjects.Length; i++)
        {
            converter.Add(itsSubObjects[i].ToString());
        }

        return converter.GetBytes();
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        itsType = (eDrawCommandType)reader.ReadInt32();
        itsNodeID = reader.ReadString();
        itsRecordingNodeID = reader.ReadString();
        itsAnimationsNodeID = reader.ReadString();
        itsIsFavourite = reader.ReadBoolean();
        itsPositionX = reader.ReadSingle();
        itsPositionY = reader.ReadSingle();
        itsPositionZ = reader.ReadSingle();
        itsScale = reader.ReadSingle();

        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        float w = reader.ReadSingle();
        itsRotation = new Quaternion(x, y, z, w);

        itsDepth = reader.ReadSingle();
        itsAlpha = reader.ReadSingle();
        itsAnimationSpeed = reader.ReadSingle();

        int subObjectsLen = reader.ReadInt32();
        List<System.Guid> subObjectList = new List<System.Guid>();
        for (int i = 0; i < subObjectsLen; i++)
        {
            subObjectList.Add(new System.Guid(reader.ReadString()));
        }
        itsSubObjects = subObjectList.ToArray();
    }

    /// <summary>
    /// Reads from the node ID onward, in the order GetBytes writes after its type byte; each Guid
    /// parse throws on a malformed string.
    /// </summary>
    public static TTDrawCommandNodeCreateGroup Decode(DataConverter theConverter, int theVersion)
    {
        DataConverter converter = theConverter;
        System.Guid nodeID = new System.Guid(converter.ReadString());
        System.Guid recordingNodeID = new System.Guid(converter.ReadString());
        System.Guid animationsNodeID = new System.Guid(converter.ReadString());
        bool isFavourite = converter.ReadBool();
        float positionX = converter.ReadFloat();
        float positionY = converter.ReadFloat();
        float positionZ = converter.ReadFloat();
        Vector3 position = new Vector3(positionX, positionY, positionZ);
        float scale = converter.ReadFloat();
        float xRotation = converter.ReadFloat();
        float yRotation = converter.ReadFloat();
        float zRotation = converter.ReadFloat();
        float wRotation = converter.ReadFloat();
        Quaternion rotation = new Quaternion(xRotation, yRotation, zRotation, wRotation);
        float depth = converter.ReadFloat();
        float alpha = converter.ReadFloat();
        float animationSpeed = converter.ReadFloat();
        int subObjectsLen = converter.ReadInt();
        List<System.Guid> subObjectList = new List<System.Guid>();
        for (int i = 0; i < subObjectsLen; i++)
        {
            subObjectList.Add(new System.Guid(converter.ReadString()));
        }
        System.Guid[] subObjects = subObjectList.ToArray();

        TTDrawCommandNodeCreateGroup data = new TTDrawCommandNodeCreateGroup();
        data.Init(nodeID, recordingNodeID, animationsNodeID, isFavourite, position, scale, rotation, depth, alpha, animationSpeed, subObjects);
        return data;
    }

    /// <summary>
    /// Guid is a value type, so copying the array gives the copy its own sub-object list; the other
    /// values are passed through Init as they are.
    /// </summary>
    public override TTDrawCommandBase GetShallowCopy()
    {
        System.Guid[] subObjects = new System.Guid[itsSubObjects.Length];
        itsSubObjects.CopyTo(subObjects, 0);
        TTDrawCommandNodeCreateGroup shallowCopy = new TTDrawCommandNodeCreateGroup();
        shallowCopy.Init(GetNodeID(), GetRecordingNodeID(), GetAnimationsNodeID(), itsIsFavourite, itsPosition, itsScale, itsRotation, itsDepth, itsAlpha, itsAnimationSpeed, subObjects);
        return shallowCopy;
    }
}
