/*
 * Defines animation keyframes and the draw commands that add an animation to a node or delete one.
 * Each command travels two ways: through NetworkWriter and NetworkReader via Serialize and
 * Deserialize, and through a DataConverter via GetBytes and the static Decode. Both paths keep one
 * field order after the node ID: animation ID string, type count and types, timestamp, keyframe
 * count with ten floats per keyframe, then create time, time offset, paused flag, speed and linear
 * strength. Decode rebuilds the command through Init, which also stamps the command type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class TTAnimationKeyFrameBase
{
}

[Serializable]
public partial class TTAnimationKeyFrame : TTAnimationKeyFrameBase
{
    private float itsTime = 0;
    private float itsSpeed = 1.0f;
    /// <summary>
    /// Position is held in these two public floats so Unity serialization stores them; the
    /// itsPosition property packs them into a Vector2 and unpacks them from one.
    /// </summary>
    public float itsX = 0;
    public float itsY = 0;
    public float itsScale = 0;
    public float itsDepth = 0;
    public float itsAlpha = 0;

    public TTAnimationKeyFrame(float theTime, Vector2 thePosition, Quaternion theRotation, float theScale, float theDepth, float theAlpha)
    {
        itsPosition = thePosition;
        itsTime = theTime;
        itsScale = theScale;
        itsRotation = theRotation;
        itsDepth = theDepth;
        itsAlpha = theAlpha;
    }

    /// <summary>
    /// Copies every value except itsSpeed, so the copy keeps the initial speed of 1.0 whatever
    /// theOther's speed is.
    /// </summary>
    public TTAnimationKeyFrame(TTAnimationKeyFrame theOther)
    {
        itsPosition = theOther.itsPosition;
        itsTime = theOther.itsTime;
        itsScale = theOther.itsScale;
        itsRotation = theOther.itsRotation;
        itsDepth = theOther.itsDepth;
        itsAlpha = theOther.itsAlpha;
    }

    /// <summary>
    /// Compares position, scale, rotation, depth and alpha, and ignores time and speed. Unity's ==
    /// on Vector2 and Quaternion tolerates tiny float differences, while scale, depth and alpha
    /// must match exactly.
    /// </summary>
    public bool IsTheSameAs(TTAnimationKeyFrame theOther)
    {
        if (theOther.itsPosition == itsPosition &&
            theOther.itsScale == itsScale &&
            theOther.itsRotation == itsRotation &&
            theOther.itsDepth == itsDepth &&
            theOther.itsAlpha == itsAlpha)
        {
            return true;
        }

        return false;
    }

    public Vector2 itsPosition
    {
        get
        {
            return new Vector2(itsX, itsY);
        }
        set
        {
            itsX = value.x;
            itsY = value.y;
        }
    }
    public void SetTime(float theTime)
    {
        itsTime = theTime;
    }
    public float GetTime()
    {
        return itsTime;
    }
    public void SetSpeed(float theSpeed)
    {
        // Only the magnitude is stored: SetSpeed(-2) leaves a speed of 2.
        itsSpeed = Math.Abs(theSpeed);
    }

    public float GetSpeed()
    {
        return itsSpeed;
    }
}

[Serializable]
public class TTDrawCommandAnimationAdd : TTDrawCommandBase
{
    public System.Guid itsAnimationID;
    public List<TTAnimation.eAnimationType> itsAnimationTypes;
    public float itsTimeStamp;
    public TTAnimationKeyFrame[] itsKeyFrames;
    public float itsAnimationCreateTime;
    public float itsAnimationTimeOffset;
    public bool itsIsPaused;
    public float itsLinearAnimationStrength;
    public float itsSpeed = 1.0f;

    public TTDrawCommandAnimationAdd()
    {

    }

    /// <summary>
    /// Sets every field and forces itsType to the add-animation type. The type list and keyframe
    /// array are kept by reference, not copied.
    /// </summary>
    public void Init(System.Guid theNodeID, System.Guid theAnimationID, List<TTAnimation.eAnimationType> theAnimationTypes, float theTimeStamp, TTAnimationKeyFrame[] theAnimationKeyFrames, float theAnimationCreateTime, float theAnimationTimeOffset, bool theIsPaused, float theSpeed, float theLinearAnimationStrength)
    {
        SetNodeID(theNodeID);
        itsType = eDrawCommandType.eTTDrawCommandAnimationAdd;
        itsAnimationID = theAnimationID;
        itsAnimationTypes = theAnimationTypes;
        itsTimeStamp = theTimeStamp;
        itsKeyFrames = theAnimationKeyFrames;
        itsAnimationCreateTime = theAnimationCreateTime;
        itsAnimationTimeOffset = theAnimationTimeOffset;
        itsIsPaused = theIsPaused;
        itsSpeed = theSpeed;
        itsLinearAnimationStrength = theLinearAnimationStrength;
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // The type is written as an int right after the base part, and Deserialize reads it back
        // at the same position.
        writer.Write((int)itsType);
        writer.Write(itsNodeID);
        writer.Write(itsAnimationID.ToString());
        writer.Write(itsAnimationTypes.Count);
        for (int i = 0; i < itsAnimationTypes.Count; i++)
        {
            writer.Write((int)itsAnimationTypes[i]);
        }

        writer.Write(itsTimeStamp);

        writer.Write(itsKeyFrames.Length);

        // Each keyframe is ten floats in a fixed order. Per-keyframe speed is not written, so
        // deserialized keyframes come back with speed 1.0.
        for (int i = 0; i < itsKeyFrames.Length; i++)
        {
            writer.Write(itsKeyFrames[i].itsPosition.x);
            writer.Write(itsKeyFrames[i].itsPosition.y);
            writer.Write(itsKeyFrames[i].GetTime());
            writer.Write(itsKeyFrames[i].itsScale);
            writer.Write(itsKeyFrames[i].itsRotation.x);
            writer.Write(itsKeyFrames[i].itsRotation.y);
            writer.Write(itsKeyFrames[i].itsRotation.z);
            writer.Write(itsKeyFrames[i].itsRotation.w);
            writer.Write(itsKeyFrames[i].itsDepth);
            writer.Write(itsKeyFrames[i].itsAlpha);
        }

        writer.Write(itsAnimationCreateTime);
        writer.Write(itsAnimationTimeOffset);
        writer.Write(itsIsPaused);
        writer.Write(itsSpeed);
        writer.Write(itsLinearAnimationStrength);
    }

    public override byte[] GetBytes(DataConverter theConverter)
    {
        DataConverter converter = theConverter;
        base.GetBytes(theConverter);
        // The animation ID goes out as its string form, and the reading side parses it with the
        // Guid constructor, which throws on a malformed string.
        converter.Add(itsAnimationID.ToString());
        converter.Add(itsAnimationTypes.Count);
        for (int i = 0; i < itsAnimationTypes.Count; i++)
        {
            converter.Add((int)itsAnimationTypes[i]);
        }

        converter.Add(itsTimeStamp);

        // Through a FileDataConverter each keyframe costs 40 bytes (ten 4-byte floats), so three
        // keyframes add a 4-byte count plus 120 bytes.
        converter.Add(itsKeyFrames.Length);

        for (int i = 0; i < itsKeyFrames.Length; i++)
        {
            converter.Add(itsKeyFrames[i].itsPosition.x);
            converter.Add(itsKeyFrames[i].itsPosition.y);
            converter.Add(itsKeyFrames[i].GetTime());
            converter.Add(itsKeyFrames[i].itsScale);
            converter.Add(itsKeyFrames[i].itsRotation.x);
            converter.Add(itsKeyFrames[i].itsRotation.y);
            converter.Add(itsKeyFrames[i].itsRotation.z);
            converter.Add(itsKeyFrames[i].itsRotation.w);
            converter.Add(itsKeyFrames[i].itsDepth);
            converter.Add(itsKeyFrames[i].itsAlpha);
        }

        converter.Add(itsAnimationCreateTime);
        converter.Add(itsAnimationTimeOffset);
        converter.Add(itsIsPaused);
        converter.Add(itsSpeed);
        converter.Add(itsLinearAnimationStrength);

        // With a FileDataConverter this returns the whole buffer, including any bytes added before
        // this command.
        return converter.GetBytes();
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        itsType = (eDrawCommandType)reader.ReadInt32();
        SetNodeID(reader.ReadString());
        // The Guid constructor throws here if the string is not a valid Guid.
        itsAnimationID = new System.Guid(reader.ReadString());

        int amountTypes = reader.ReadInt32();
        List<TTAnimation.eAnimationType> types = new List<TTAnimation.eAnimationType>();
        for (int i = 0; i < amountTypes; i++)
        {
            TTAnimation.eAnimationType type = (TTAnimation.eAnimationType)reader.ReadInt32();
            types.Add(type);
        }
        itsAnimationTypes = types;

        itsTimeStamp = reader.ReadSingle();

        int keyFramesLenth = reader.ReadInt32();
        List<TTAnimationKeyFrame> keyFrames = new List<TTAnimationKeyFrame>();

        for (int i = 0; i < keyFramesLenth; i++)
        {
            Vector2 aPosition = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            float aTime = reader.ReadSingle();
            float aScale = reader.ReadSingle();
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            float w = reader.ReadSingle();
            Quaternion aRotation = new Quaternion(x, y, z, w);
            float depth = reader.ReadSingle();
            float alpha = reader.ReadSingle();

            keyFrames.Add(new TTAnimationKeyFrame(aTime, aPosition, aRotation, aScale, depth, alpha));
        }
        itsKeyFrames = keyFrames.ToArray();

        itsAnimationCreateTime = reader.ReadSingle();
        itsAnimationTimeOffset = reader.ReadSingle();
        itsIsPaused = reader.ReadBoolean();
        itsSpeed = reader.ReadSingle();
        itsLinearAnimationStrength = reader.ReadSingle();
    }

    public static TTDrawCommandAnimationAdd Decode(DataConverter theConverter, int theVersion)
    {
        DataConverter converter = theConverter;
        // Expects the node ID string first, then reads each later field in the order GetBytes adds
        // them; a change of order on either side shifts every read after it.
        System.Guid nodeID = new System.Guid(converter.ReadString());
        System.Guid animationID = new System.Guid(converter.ReadString());

        int amountTypes = converter.ReadInt();
        List<TTAnimation.eAnimationType> types = new List<TTAnimation.eAnimationType>();
        for (int i = 0; i < amountTypes; i++)
        {
            TTAnimation.eAnimationType type = (TTAnimation.eAnimationType)converter.ReadInt();
            types.Add(type);
        }

        float aTimeStamp = converter.ReadFloat();

        int keyFramesLenth = converter.ReadInt();
        List<TTAnimationKeyFrame> keyFrameList = new List<TTAnimationKeyFrame>();

        for (int i = 0; i < keyFramesLenth; i++)
        {
            Vector2 aPosition = new Vector2(converter.ReadFloat(), converter.ReadFloat());
            float aTime = converter.ReadFloat();
            float aScale = converter.ReadFloat();
            float x = converter.ReadFloat();
            float y = converter.ReadFloat();
            float z = converter.ReadFloat();
            float w = converter.ReadFloat();
            Quaternion aRotation = new Quaternion(x, y, z, w);
            float depth = converter.ReadFloat();
            float alpha = converter.ReadFloat();

            keyFrameList.Add(new TTAnimationKeyFrame(aTime, aPosition, aRotation, aScale, depth, alpha));
        }
        TTAnimationKeyFrame[] animationKeyFrames = keyFrameList.ToArray();

        float theAnimationCreateTime = converter.ReadFloat();
        float theAnimationTimeOffset = converter.ReadFloat();
        // The paused flag is one byte in the converter stream, and any non-zero byte counts as
        // true.
        bool isPaused = converter.ReadBool();
        float theSpeed = converter.ReadFloat();
        float theLinearAnimationStrength = converter.ReadFloat();

        TTDrawCommandAnimationAdd data = new TTDrawCommandAnimationAdd();
        data.Init(nodeID, animationID, types, aTimeStamp, animationKeyFrames, theAnimationCreateTime, theAnimationTimeOffset, isPaused, theSpeed, theLinearAnimationStrength);
        return data;
    }

    /// <summary>
    /// Keyframes are cloned one by one, so edits to the copy's keyframes leave the original's
    /// untouched, but both commands share the same itsAnimationTypes list instance. The cloned
    /// keyframes lose their speed, because the copy constructor does not carry it.
    /// </summary>
    public override TTDrawCommandBase GetShallowCopy()
    {
        TTAnimationKeyFrame[] keyFrames = new TTAnimationKeyFrame[itsKeyFrames.Length];
        for (int i = 0; i < itsKeyFrames.Length; i++)
        {
            TTAnimationKeyFrame oldKeyFrame = itsKeyFrames[i];
            keyFrames[i] = new TTAnimationKeyFrame(oldKeyFrame);
        }

        TTDrawCommandAnimationAdd shallowCopy = new TTDrawCommandAnimationAdd();
        shallowCopy.Init(GetNodeID(), itsAnimationID, itsAnimationTypes, itsTimeStamp, keyFrames, itsAnimationCreateTime, itsAnimationTimeOffset, itsIsPaused, itsSpeed, itsLinearAnimationStrength);
        return shallowCopy;
    }
}

/// <summary>
/// The delete command carries only the node ID: GetBytes writes just the base part, and Decode
/// reads just the node ID string.
/// </summary>
[Serializable]
public class TTDrawCommandAnimationDelete : TTDrawCommandBase
{
    public TTDrawCommandAnimationDelete()
    {

    }

    public void Init(System.Guid theNodeID)
    {
        SetNodeID(theNodeID);
        itsType = eDrawCommandType.eTTDrawCommandAnimationDelete;
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((int)itsType);
        // Only the type and node ID travel over the network, and Deserialize reads them back in
        // that order.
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

    public static TTDrawCommandAnimationDelete Decode(DataConverter theConverter, int theVersion)
    {
        DataConverter converter = theConverter;

        System.Guid nodeID = new System.Guid(converter.ReadString());

        TTDrawCommandAnimationDelete data = new TTDrawCommandAnimationDelete();
        data.Init(nodeID);
        return data;
    }
}
