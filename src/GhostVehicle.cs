using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public partial class GhostVehicle : MonoBehaviour {

    const int framesPerSecond = 10;
    const float frameInterval = (1.0f / framesPerSecond);

    enum State {
        Idle,
        Recording,
        Playing,
        Challenging,
    };

    public Vehicle ghostVehicle;

    public const string DefaultGhostName = "Ghost";

    public GameObject vehicleMarker;
    public bool bUsingGhostMarker;

    State state;
    List<int> pickupsOnField = new List<int>(20);

    List<GhostPickup> pickupsClaimed = new List<GhostPickup>(20);

    List<int> trafficSeeds = new List<int>(20);

    bool[] HaveShownFeedback = new bool[3];

    internal static string androidSavePath;

    bool bStopRecording;
    bool bTorsoRested = false;

    GhostRecording current;
    GhostRecording last;
    GhostRecording best;

    GhostRecording loaded;

    int pickupOnFieldCurrent;
    int pickupClaimedCurrent;
    int trafficSeedCurrent;

    bool bPlaybackOver;

    bool bShouldUpdate;

    public static GhostVehicle instance = null;

    static byte[] keyMask = new byte[32];

    static byte[] maskedKey = new byte[32];

    public static bool bOwned = true;
    public static bool bChallengeNext = false;
    public static bool bReplayNext = false;

    public class GhostPickup
    {
        public float timestamp;
        public int pickupIndex;
        public float duration;
    }

    public partial class GhostRecording
    {
        const uint MAGIC_NONCE = 0xD0D0FA17;
        const ushort VERSION_MAJOR = 1;

        const ushort VERSION_MINOR = 10;

        public struct SpecialAbilities
        {
            public bool[] data;
        };
        public struct AdRewardAbilities
        {
            public float[] data;
        };


        public List<GhostFrameCar> carFrames = new List<GhostFrameCar>(3000);
        public List<GhostFrameRagdoll> ragdollFrames = new List<GhostFrameRagdoll>(200);
        public GhostFrameRagdoll ragdollFrameCrash;
        public List<float> frameTimestamps = new List<float>(3000);
        public int crashFrameID = -1;

        public List<int> pickupsOnField = new List<int>(20);

        public List<int> trafficSeeds = new List<int>(20);

        public List<int> crashEffectReplayPickups = new List<int>(5);

        public List<GhostPickup> pickupsClaimed = new List<GhostPickup>(20);
        public Vector3[] ragdollFinalVelocities = null;
        public float crashTimestamp = 0;
        public int themeID = -1;
        public int crashEffectReplayPickupsCurrent = 0;
        public float timeTillNextFrame;
        public int frameCount;
        public float timestampForStart;
        public float torsoRestedTimestamp = -1;
        public int vehicleID;
        public int driverID;
        public int costumeID;
        public int seed;
        public float distance;

        public bool bPickupsAreSimulated = true;

        public SpecialAbilities specialAbilities;
        public SpecialAbilities specialAbilitiesOwned;
        public AdRewardAbilities adRewardAbilities;

        public int CrashEffectPickupStartIter;

        public string ghostName = DefaultGhostName;

        public bool bBigHead;


        public GhostRecording() {
            GhostVehicle.ResetSpecialAbilities(ref specialAbilities, ref specialAbilitiesOwned, ref adRewardAbilities);
        }

        public void PrintRecordingInfo()
        {

        }

        GhostFrameRagdoll.Bone ReadBone(BinaryReader bin, bool bFixedPoint = true, bool compress = true)
        {
            GhostFrameRagdoll.Bone b;
            b.rotation = ReadQuaternion(bin, bFixedPoint, compress);
            b.angularVelocity = ReadVector3(bin);
            return b;
        }
        GhostFrameRagdoll.Bone ReadBone(BinaryReader bin, Vector3 minVel, Vector3 maxVel, bool bFixedPoint = true, bool compress = true)
        {
            GhostFrameRagdoll.Bone b;
            b.rotation = ReadQuaternion(bin, bFixedPoint, compress);
            b.angularVelocity = ReadVector3(bin, minVel, maxVel);
            return b;
        }

        void WriteVector3(Vector3 v, BinaryWriter bin, bool crushed = false)
        {
            if (!crushed) {
                bin.Write(v.x);
                bin.Write(v.y);
                bin.Write(v.z);
            } else {
                WriteUnsignedFixedPoint(v.x, bin);
                WriteUnsignedFixedPoint(v.y, bin);
                WriteUnsignedFixedPoint(v.z, bin);
            }
        }

        Vector3 ReadVector3(BinaryReader bin, bool crushed = false)
        {
            Vector3 v;
            if (!crushed) {
                v.x = bin.ReadSingle();
                v.y = bin.ReadSingle();
                v.z = bin.ReadSingle();
            } else {
                v.x = ReadUnsignedFixedPoint(bin);
                v.y = ReadUnsignedFixedPoint(bin);
                v.z = ReadUnsignedFixedPoint(bin);
            }
            return v;
        }

        void WriteVector3(Vector3 v, Vector3 min, Vector3 max, BinaryWriter bin)
        {
            for (int i = 0; i < 3; i++) {
                v[i] = (v[i] - min[i]) / (max[i] - min[i]);
            }
            WriteVector3(v, bin, true);
        }

        Vector3 ReadVector3(BinaryReader bin, Vector3 min, Vector3 max)
        {
            Vector3 v = ReadVector3(bin, true);
            for (int i = 0; i < 3; i++) {
                v[i] = v[i] * (max[i] - min[i]) + min[i];
            }
            return v;
        }

        void WriteFixedPoint(float v, BinaryWriter bin)
        {
            v *= (1.0f / (1.0f / 32768.0f));
            // Clamped so a full 1.0 (32768) stays at the top of the signed 16-bit range.
            bin.Write((short)Mathf.Clamp(v, short.MinValue, short.MaxValue));
        }

        float ReadFixedPoint(BinaryReader bin)
        {
            float v = bin.ReadInt16();
            v *= (1.0f / 32768.0f);
            return v;
        }

        void WriteUnsignedFixedPoint(float v, BinaryWriter bin)
        {
            v *= (1.0f / (1.0f / 65535.0f));
            bin.Write((ushort)v);
        }

        float ReadUnsignedFixedPoint(BinaryReader bin)
        {
            float v = bin.ReadUInt16();
            v *= (1.0f / 65535.0f);
            return v;
        }

        void WriteQuaternion(Quaternion q, BinaryWriter bin, bool bFixedPoint = true, bool compress = true)
        {
            if (bFixedPoint) {
                float x = q.x;
                float y = q.y;
                float z = q.z;
                float w = q.w;

                // This ensures the Quaternion has w>=0
                // Empirically this seems to perform better as the differences in values
                // has a pattern of (+,+,+,0), (-,-,-,0)
                if (compress && w < 0) {
                    w *= -1;
                    x *= -1;
                    y *= -1;
                    z *= -1;
                }

                WriteFixedPoint(x, bin);
                WriteFixedPoint(y, bin);
                WriteFixedPoint(z, bin);
                if (!compress)
                    WriteFixedPoint(w, bin);
            } else {
                bin.Write(q.x);
                bin.Write(q.y);
                bin.Write(q.z);
                bin.Write(q.w);
            }
        }

        Quaternion ReadQuaternion(BinaryReader bin, bool bFixedPoint = true, bool compress = true)
        {
            Quaternion r;
            if (bFixedPoint) {
                float x = ReadFixedPoint(bin);
                float y = ReadFixedPoint(bin);
                float z = ReadFixedPoint(bin);
                float w;
                if (compress) {
                    float sqw = 1.0f - x * x - y * y - z * z;
                    if (sqw < 0) {
                        w = 0;
                    } else {
                        w = Mathf.Sqrt(sqw);
                    }
                } else {
                    w = ReadFixedPoint(bin);
                }
                r = new Quaternion(x, y, z, w);
            } else {
                float x = bin.ReadSingle();
                float y = bin.ReadSingle();
                float z = bin.ReadSingle();
                float w = bin.ReadSingle();
                r = new Quaternion(x, y, z, w);
            }
            return r;
        }

        void WritePickupList(List<GhostPickup> items, BinaryWriter bin)
        {
            // Record the number of items in this list
            bin.Write((ushort)items.Count);
            if (items.Count != 0) {
                for (int i = 0; i < items.Count; i++) {
                    GhostPickup item = items[i];
                    bin.Write((System.Int16)item.pickupIndex);
                    WriteUnsignedFixedPoint(item.duration, bin);
                    bin.Write(item.timestamp);
                }
            }
        }

        void ReadPickupListOld(List<GhostPickup> items, BinaryReader bin)
        {
            int count = bin.ReadInt16();
            if (count > 0) {
                items.Clear();
                float[] timestamps = DecodeTimestamps(bin, count);
                float[] durations = DecodeTimestamps(bin, count);
                for (int i = 0; i < count; i++) {
                    GhostPickup item = new GhostPickup();
                    item.pickupIndex = bin.ReadInt16();
                    item.timestamp = timestamps[i];
                    item.duration = ReadUnsignedFixedPoint(bin);
                    items.Add(item);
                }
            }
        }

        void ReadPickupList(List<GhostPickup> items, BinaryReader bin)
        {
            int count = bin.ReadInt16();
            if (count > 0) {
                items.Clear();
                for (int i = 0; i < count; i++) {
                    GhostPickup item = new GhostPickup();
                    item.pickupIndex = bin.ReadInt16();
                    item.duration = ReadUnsignedFixedPoint(bin);
                    item.timestamp = bin.ReadSingle();
                    items.Add(item);
                }
            }
        }

        void WriteInt16List(List<int> items, BinaryWriter bin)
        {
            // Record the number of items in this list
            bin.Write((ushort)items.Count);
            for (int i = 0; i < items.Count; i++)
                bin.Write((System.Int16)items[i]);
        }

        void ReadInt16List(List<int> items, BinaryReader bin)
        {
            for (int count = bin.ReadInt16(), i = 0; i < count; i++)
                items.Add(bin.ReadInt16());
        }

        void WriteInt32List(List<int> items, BinaryWriter bin)
        {
            // Record the number of items in this list
            bin.Write((ushort)items.Count);
            for (int i = 0; i < items.Count; i++)
                bin.Write(items[i]);
        }

        void ReadInt32List(List<int> items, BinaryReader bin)
        {
            for (int count = bin.ReadInt16(), i = 0; i < count; i++)
                items.Add(bin.ReadInt32());
        }

        void WriteFloatList(List<float> items, BinaryWriter bin)
        {
            // Record the number of items in this list
            bin.Write((ushort)items.Count);
            for (int i = 0; i < items.Count; i++)
                bin.Write(items[i]);
        }

        void ReadFloatList(List<float> items, BinaryReader bin)
        {
            for (int count = bin.ReadInt16(), i = 0; i < count; i++)
                items.Add(bin.ReadSingle());
        }

        GhostFrameRagdoll ReadRagdollFrame(BinaryReader bin, bool bFixedPoint = true, bool compress = true)
        {
            GhostFrameRagdoll ret = new GhostFrameRagdoll();
            int count = bin.ReadInt16();
            ret.limbs = new GhostFrameRagdoll.Bone[count];
            for (int i = 0; i < count; i++) {
                ret.limbs[i] = ReadBone(bin, bFixedPoint, compress);
            }
            ReadBone(bin, bFixedPoint, compress);
            ReadBone(bin, bFixedPoint, compress);
            ret.pelvisPosition = ReadVector3(bin);
            ret.pelvisVelocity = ReadVector3(bin);
            return ret;
        }

        GhostFrameRagdoll ReadRagdollFrame(BinaryReader bin, Vector3 minVelocity, Vector3 maxVelocity, bool bFixedPoint = true, bool compress = true)
        {
            GhostFrameRagdoll ret = new GhostFrameRagdoll();
            int count = bin.ReadInt16();
            ret.limbs = new GhostFrameRagdoll.Bone[count];
            for (int i = 0; i < count; i++) {
                ret.limbs[i] = ReadBone(bin, minVelocity, maxVelocity, bFixedPoint, compress);
            }
            ReadBone(bin, minVelocity, maxVelocity, bFixedPoint, compress);
            ReadBone(bin, minVelocity, maxVelocity, bFixedPoint, compress);
            ret.pelvisPosition = ReadVector3(bin);
            ret.pelvisVelocity = ReadVector3(bin);
            return ret;
        }

        void WriteRagdollBones(BinaryWriter bin, GhostFrameRagdoll.Bone[] limbs, Vector3 minVelocity, Vector3 maxVelocity)
        {
            for(int i = 0; i < limbs.Length; i++) {
                EncodeRotAndAngVel(bin, limbs[i].rotation, limbs[i].angularVelocity, minVelocity, maxVelocity);
            }
        }

        GhostFrameRagdoll.Bone[] ReadRagdollBones(BinaryReader bin, Vector3 minVelocity, Vector3 maxVelocity, int boneCount)
        {
            GhostFrameRagdoll.Bone[] bones = new GhostFrameRagdoll.Bone[boneCount];
            for (int i = 0; i < boneCount; i++) {                                
                DecodeRotAndAngVel(bin, out bones[i].rotation, out bones[i].angularVelocity, minVelocity, maxVelocity);
            }
            return bones;
        }

        void EncodeRotAndAngVel(BinaryWriter bin, Quaternion rot, Vector3 angVel, Vector3 minAngVel, Vector3 maxAngVel)
        {
            float[] r = { rot.x, rot.y, rot.z };
            if (rot.w < 0.0f) {
                for (int i = 0; i < 3; i++) {
                    r[i] = -r[i];
                }
            }
            for (int i = 0; i < 3; i++) {
                angVel[i] = (angVel[i] - minAngVel[i]) / (maxAngVel[i] - minAngVel[i]);
            }


            uint[] flat = new uint[3];
            flat[0] = (uint)(2048 + r[0] * 2047.0f);
            flat[0] |= (uint)((2048 + r[1] * 2047.0f)) << 12;

            flat[1] = (uint)(2048 + r[2] * 2047.0f);
            flat[1] |= (uint)(angVel[0] * 4095.0f) << 12;

            flat[2] = (uint)(angVel[1] * 4095.0f);
            flat[2] |= (uint)(angVel[2] * 4095.0f) << 12;

            byte[] sendBytes = new byte[9];
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 3; j++) {
                    sendBytes[i*3 + j] = (byte)((flat[i] >> j*8) & 0xFF);
                }
            }
            bin.Write(sendBytes);
        }


        void EncodePositions(BinaryWriter bin, float[] timestamps, Vector3[] positions)
        {
            Debug.Assert(positions.Length == timestamps.Length);
            int count = positions.Length;
            int i1 = count - 1;

            float duration = timestamps[i1] - timestamps[0];

            Vector3 offsetMin = Vector3.zero;
            Vector3 offsetMax = Vector3.zero;
            for (int i = 0; i < count; i++) {
                float t = (timestamps[i] - timestamps[0]) / duration;
                Vector3 lerped = Vector3.Lerp(positions[0], positions[i1], t);
                Vector3 offset = positions[i] - lerped;
                MinMax(ref offsetMin, ref offsetMax, offset);
            }

            Vector3 minOffsetPosition = positions[0] + offsetMin;
            Vector3 maxOffsetPosition = positions[i1] + offsetMin;
            Vector3 extents = offsetMax - offsetMin;
            Vector3 scale = new Vector3(65535.0f / extents.x, 65535.0f / extents.y, 65535.0f / extents.z);

            WriteVector3(minOffsetPosition, bin);
            WriteVector3(maxOffsetPosition, bin);
            WriteVector3(extents, bin);

            for (int i = 0; i < count; i++) {
                float t = (timestamps[i] - timestamps[0]) / duration;
                Vector3 lerped = Vector3.Lerp(minOffsetPosition, maxOffsetPosition, t);
                Vector3 offset = Vector3.Scale(positions[i] - lerped, scale);
                for (int j = 0; j < 3; j++) {
                    bin.Write((ushort)offset[j]);
                }
            }
        }

        Vector3[] DecodePositions(BinaryReader bin, float[] timestamps)
        {
            int count = timestamps.Length;
            int i1 = count - 1;

            float duration = timestamps[i1] - timestamps[0];

            Vector3 minOffsetPosition = ReadVector3(bin);
            Vector3 maxOffsetPosition = ReadVector3(bin);
            Vector3 extents = ReadVector3(bin);
            Vector3 invScale = extents / 65535.0f;

            Vector3[] ret = new Vector3[count];
            for (int i = 0; i < count; i++) {
                float t = (timestamps[i] - timestamps[0]) / duration;
                Vector3 lerped = Vector3.Lerp(minOffsetPosition, maxOffsetPosition, t);
                Vector3 temp = Vector3.zero;
                for (int j = 0; j < 3; j++) {
                    temp[j] = bin.ReadUInt16();
                }
                ret[i] = (lerped + Vector3.Scale(temp, invScale));
            }

            return ret;
        }

        void EncodeVelocities(BinaryWriter bin, Vector3[] velocities)
        {
            Vector3 min = Vector3.one * (float.MaxValue);
            Vector3 max = Vector3.one * (float.MinValue);
            foreach (Vector3 v in velocities) {
                MinMax(ref min, ref max, v);
            }

            WriteVector3(min, bin);
            WriteVector3(max, bin);
            Vector3 diff = max - min;
            Vector3 scale = new Vector3();
            scale.x = 65535.0f / diff.x;
            scale.y = 65535.0f / diff.y;
            scale.z = 65535.0f / diff.z;
            foreach (Vector3 v in velocities) {
                Vector3 temp = Vector3.Scale((v - min), scale);
                bin.Write((ushort)(temp.x));
                bin.Write((ushort)(temp.y));
                bin.Write((ushort)(temp.z));
            }
        }

        Vector3[] DecodeVelocities(BinaryReader bin, int count)
        {
            Vector3 min = ReadVector3(bin);
            Vector3 max = ReadVector3(bin);
            Vector3 diff = max - min;
            Vector3 invScale = new Vector3();
            invScale.x = diff.x / 65535.0f;
            invScale.y = diff.y / 65535.0f;
            invScale.z = diff.z / 65535.0f;
            Vector3[] ret = new Vector3[count];
            for (int i = 0; i < count; i++) {
                ret[i].x = bin.ReadUInt16() * invScale.x + min.x;
                ret[i].y = bin.ReadUInt16() * invScale.y + min.y;
                ret[i].z = bin.ReadUInt16() * invScale.z + min.z;
            }
            return ret;
        }

        void EncodeTimestamps(BinaryWriter bin, float[] timestamps)
        {
            int count = timestamps.Length;
            int i1 = count - 1;
            float min = timestamps[0];
            float start = min;
            float end = timestamps[i1];
            float duration = end - start;

            float argmin = 0;
            float argmax = 0;
            for (int i = 0; i < count; i++) {
                float ideal = min + duration * ((float)i / (float)i1);
                float argument = (timestamps[i] - ideal);
                argmin = Mathf.Min(argmin, argument);
                argmax = Mathf.Max(argmax, argument);
            }

            float offset = min + argmin;
            float extent = argmax - argmin;
            float scale = 65535.0f / extent;
            bin.Write(offset);
            bin.Write(duration);
            bin.Write(extent);
            for (int i = 0; i < count; i++) {
                float ideal = offset + duration * ((float)i / (float)i1);
                float argument = (timestamps[i] - ideal) * scale;
                bin.Write((UInt16)argument);
            }
        }

        float[] DecodeTimestamps(BinaryReader bin, int count)
        {
            int i1 = count - 1;
            float offset = bin.ReadSingle();
            float duration = bin.ReadSingle();
            float extents = bin.ReadSingle();
            float invScale = extents / 65535.0f;

            float[] ret = new float[count];
            for (int i = 0; i < count; i++) {
                float ideal = offset + duration * ((float)i / (float)i1);
                ret[i] = ideal + (invScale * bin.ReadUInt16());
            }

            return ret;
        }

        void MinMax(ref Vector3 min, ref Vector3 max, GhostFrameRagdoll fr)
        {
            for (int i = 0; i < fr.limbs.Length; i++) {
                min = Vector3.Min(fr.limbs[i].angularVelocity, min);
                max = Vector3.Max(fr.limbs[i].angularVelocity, max);
            }
        }

        void MinMax(ref Vector3 min, ref Vector3 max, Vector3 v)
        {
            min = Vector3.Min(min, v);
            max = Vector3.Max(max, v);
        }

        public void SaveHeader(Stream output)
        {
            BinaryWriter bin = new BinaryWriter(output);
            bin.Write(MAGIC_NONCE);
            bin.Write(VERSION_MAJOR);
            bin.Write(VERSION_MINOR);
            bin.Write(distance);
            bin.Write((ushort)vehicleID);
            bin.Write((ushort)driverID);
            bin.Write((ushort)costumeID);
            bin.Write((Int16)themeID);
            bin.Write((uint)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds);
        }

        public void SaveFooter(Stream output)
        {
            BinaryWriter bin = new BinaryWriter(output);
            bin.Write(MAGIC_NONCE);
        }

        public void SaveData(Stream output)
        {
            BinaryWriter bin = new BinaryWriter(output);
            bin.Write(bPickupsAreSimulated);
            if (!bPickupsAreSimulated) {
                for (int i = 0; i < 4; i++)
                    bin.Write(specialAbilities.data[i]);

                for (int i = 0; i < 4; i++)
                    bin.Write(specialAbilitiesOwned.data[i]);

                for (int i = 0; i < 4; i++)
                    bin.Write((System.Int16)adRewardAbilities.data[i]);
            }
            bin.Write(bBigHead);
            bin.Write(crashTimestamp);
            bin.Write(timeTillNextFrame);
            bin.Write((ushort)frameCount);
            bin.Write(timestampForStart);
            bin.Write(seed);
            bin.Write(torsoRestedTimestamp);
            bin.Write((UInt16)CrashEffectPickupStartIter);
            WriteInt16List(pickupsOnField, bin);
            WritePickupList(pickupsClaimed, bin);
            WriteInt32List(trafficSeeds, bin);
            WriteInt16List(crashEffectReplayPickups, bin);

            Vector3 minVelocity = Vector3.one * (float.MaxValue);
            Vector3 maxVelocity = Vector3.one * (float.MinValue);
            for (int i = 0; i < carFrames.Count; i++) {
                GhostFrameCar fr = carFrames[i];
                maxVelocity = Vector3.Max(maxVelocity, fr.angularVelocity);
                minVelocity = Vector3.Min(minVelocity, fr.angularVelocity);
            }

            Debug.Assert(carFrames.Count == frameTimestamps.Count);
            bin.Write((UInt16)carFrames.Count);
            EncodeTimestamps(bin, frameTimestamps.ToArray());
            EncodePositions(bin, frameTimestamps.ToArray(), carFrames.ConvertAll((fr) => { return fr.position; }).ToArray());
            EncodeVelocities(bin, carFrames.ConvertAll((fr) => { return fr.velocity; }).ToArray());
            WriteVector3(minVelocity, bin);
            WriteVector3(maxVelocity, bin);
            for (int i = 0; i < carFrames.Count; i++) {
                GhostFrameCar fr = carFrames[i];
                EncodeRotAndAngVel(bin, fr.rotation, fr.angularVelocity, minVelocity, maxVelocity);
                WriteFixedPoint(fr.steeringValue, bin);
            }

            Vector3 minRagdollVelocity = Vector3.zero;
            Vector3 maxRagdollVelocity = Vector3.zero;
            for (int i = 0; i < ragdollFrames.Count; i++) {
                MinMax(ref minRagdollVelocity, ref maxRagdollVelocity, ragdollFrames[i]);
            }
            MinMax(ref minRagdollVelocity, ref maxRagdollVelocity, ragdollFrameCrash);
            for (int i = 0; i < ragdollFinalVelocities.Length; i++) {
                MinMax(ref minRagdollVelocity, ref maxRagdollVelocity, ragdollFinalVelocities[i]);
            }
            WriteVector3(minRagdollVelocity, bin);
            WriteVector3(maxRagdollVelocity, bin);

            bin.Write((ushort)ragdollFrames.Count);
            bin.Write((ushort)ragdollFrames[0].limbs.Length);
            EncodePositions(bin, frameTimestamps.GetRange(frameTimestamps.Count - ragdollFrames.Count, ragdollFrames.Count).ToArray(), ragdollFrames.ConvertAll((fr) => { return fr.pelvisPosition; }).ToArray());
            EncodeVelocities(bin, ragdollFrames.ConvertAll((from) => { return from.pelvisVelocity; }).ToArray());
            for (int i = 0; i < ragdollFrames.Count; i++) {
                WriteRagdollBones(bin, ragdollFrames[i].limbs, minRagdollVelocity, maxRagdollVelocity);
            }

            bin.Write((Int16)crashFrameID);
            WriteVector3(ragdollFrameCrash.pelvisPosition, bin);
            WriteVector3(ragdollFrameCrash.pelvisVelocity, bin);
            WriteRagdollBones(bin, ragdollFrameCrash.limbs, minRagdollVelocity, maxRagdollVelocity);
            bin.Write((ushort)ragdollFinalVelocities.Length);
            for (int i = 0; i < ragdollFinalVelocities.Length; i++) {
                WriteVector3(ragdollFinalVelocities[i], minRagdollVelocity, maxRagdollVelocity, bin);
            }
        }

        public bool LoadData(Stream input)
        {
            BinaryReader bin = new BinaryReader(input);
            uint magic = bin.ReadUInt32();
            if (magic != MAGIC_NONCE) {
                return false;
            }
            ushort versionMajor = bin.ReadUInt16();
            ushort versionMinor = bin.ReadUInt16();
            if (versionMajor != 1 || versionMinor > VERSION_MINOR) {
                Debug.Log("BAD REPLAY VERSION: " + versionMajor + "." + versionMinor);
                return false;
            }
            if (!Load_v_1_x_Header(bin, versionMajor, versionMinor)) {
                Debug.Log("BAD HEADER v" + versionMajor + "." + versionMinor);
                return false;
            }
            bool isSigned = versionMinor >= 8;

            int footerSize = (isSigned ? 32 : 0) + sizeof(uint);
            if (input.Length < input.Position + footerSize) {
                Debug.Log("BAD DATA v" + versionMajor + "." + versionMinor);
                return false;
            }

            if (isSigned) {
                long dataStart = input.Position;
                input.Position = 0;
                HMACSHA256 hmac256 = new HMACSHA256(GhostVehicle.GetCryptoKey());
                byte[] signedData = new byte[input.Length - 32];
                input.Read(signedData, 0, signedData.Length);
                byte[] computedHash = hmac256.ComputeHash(signedData);
                byte[] hash = new byte[32];
                input.Read(hash, 0, hash.Length);
                int diff = 0;
                for (int i = 0; i < computedHash.Length; i++) {
                    diff |= computedHash[i] ^ hash[i];
                }
                if (diff != 0) {
                    Debug.Log("Hash Check Failed!");
                    return false;
                }
                input.Position = dataStart;
            }

            int dataSize = (int)(input.Length - (input.Position + footerSize));
            byte[] data = new byte[dataSize];
            input.Read(data, 0, dataSize);
            MemoryStream modifiableStream = DraranorCompression.Decompress(data);
            BinaryReader dataBin = new BinaryReader(modifiableStream);

            if (!Load_v_1_x_Data(dataBin, versionMajor, versionMinor)) {
                Debug.Log("BAD DATA v" + versionMajor + "." + versionMinor);
                return false;
            }
            input.Position = input.Length - footerSize;
            bin = new BinaryReader(input);
            if (!Load_v_1_x_Footer(bin, versionMajor, versionMinor)) {
                Debug.Log("BAD DATA v" + versionMajor + "." + versionMinor);
                return false;
            }
            return true;
        }

        bool Load_v_1_x_Header(BinaryReader bin, ushort versionMajor, ushort versionMinor)
        {
            Debug.Assert(versionMajor == 1);
            Debug.Assert(versionMinor <= VERSION_MINOR);

            distance = bin.ReadSingle();
            vehicleID = bin.ReadInt16();
            driverID = bin.ReadInt16();
            costumeID = bin.ReadInt16();
            themeID = bin.ReadInt16();

            // the date is only present from minor version 8 on
            if (versionMinor > 7) {
                bin.ReadUInt32();
            }            

            return true;
        }

        bool Load_v_1_x_Footer(BinaryReader bin, ushort versionMajor, ushort versionMinor)
        {
            Debug.Assert(versionMajor == 1);
            Debug.Assert(versionMinor <= VERSION_MINOR);
            uint magic = bin.ReadUInt32();
            if (magic != MAGIC_NONCE) {
                return false;
            }
            return true;
        }

        bool Load_v_1_x_Data(BinaryReader bin, ushort versionMajor, ushort versionMinor)
        {
            Debug.Assert(versionMajor == 1);
            Debug.Assert(versionMinor <= VERSION_MINOR);

            if (versionMinor <= 9) {
                // In hindsight, the first version of the pickup simulator should not be supported
                bPickupsAreSimulated = false;
            } else {
                bPickupsAreSimulated = bin.ReadBoolean();
            }

            if (!bPickupsAreSimulated) {
                for (int i = 0; i < 4; i++)
                    specialAbilities.data[i] = bin.ReadBoolean();

                for (int i = 0; i < 4; i++)
                    specialAbilitiesOwned.data[i] = bin.ReadBoolean();

	            for (int i = 0; i < 4; i++)
		            adRewardAbilities.data[i] = bin.ReadInt16();                
            }

            bBigHead = bin.ReadBoolean();
            crashTimestamp = bin.ReadSingle();
            timeTillNextFrame = bin.ReadSingle();
            frameCount = bin.ReadInt16();
            timestampForStart = bin.ReadSingle();
            seed = bin.ReadInt32();
            torsoRestedTimestamp = bin.ReadSingle();
            CrashEffectPickupStartIter = bin.ReadInt16();            

            if (versionMinor <= 5) {
                ReadInt32List(pickupsOnField, bin);
            } else {
                ReadInt16List(pickupsOnField, bin);
            }
            if (versionMinor > 8 && versionMinor < VERSION_MINOR) {
                ReadPickupListOld(pickupsClaimed, bin);
            } else if (versionMinor >= VERSION_MINOR) {
                ReadPickupList(pickupsClaimed, bin);
            }
            ReadInt32List(trafficSeeds, bin);
            if (versionMinor <= 5) {
                ReadInt32List(crashEffectReplayPickups, bin);
            } else {
                ReadInt16List(crashEffectReplayPickups, bin);
            }
            
            bool shouldDecompress = true;

            if (versionMinor <= 6) {
                Vector3 posMin = ReadVector3(bin);
                Vector3 posMax = ReadVector3(bin);
                Vector3 velMin = ReadVector3(bin);
                Vector3 velMax = ReadVector3(bin);

                frameCount = bin.ReadInt16();
                for (int i = 0; i < frameCount; i++) {
                    GhostFrameCar fr;
                    fr.position = ReadVector3(bin);
                    fr.velocity = ReadVector3(bin, posMin, posMax);
                    fr.rotation = ReadQuaternion(bin, true, shouldDecompress);
                    fr.angularVelocity = ReadVector3(bin, velMin, velMax);
                    fr.steeringValue = ReadFixedPoint(bin);
                    carFrames.Add(fr);
                }
            } else {
                frameCount = bin.ReadInt16();
                frameTimestamps.AddRange(DecodeTimestamps(bin, frameCount));

                Vector3[] positions = DecodePositions(bin, frameTimestamps.ToArray());
                Vector3[] velocities = DecodeVelocities(bin, frameCount);
                Vector3 minVelocity = ReadVector3(bin);
                Vector3 maxVelocity = ReadVector3(bin);
                for (int i = 0; i < frameCount; i++) {
                    GhostFrameCar fr;
                    fr.position = positions[i];
                    fr.velocity = velocities[i];
                    DecodeRotAndAngVel(bin, out fr.rotation, out fr.angularVelocity, minVelocity, maxVelocity);
                    fr.steeringValue = ReadFixedPoint(bin);
                    carFrames.Add(fr);
                }
            }

            Vector3 ragdollMinVelocity = Vector3.zero;
            Vector3 ragdollMaxVelocity = Vector3.zero;

            if (versionMinor <= 6) {
                ragdollMinVelocity = ReadVector3(bin);
                ragdollMaxVelocity = ReadVector3(bin);

                int ragdollCount = bin.ReadUInt16();
                for (int i = 0; i < ragdollCount; i++) {
                    ragdollFrames.Add(ReadRagdollFrame(bin, ragdollMinVelocity, ragdollMaxVelocity, true, shouldDecompress));
                }
            }

            if (versionMinor <= 6) {
                ReadFloatList(frameTimestamps, bin);
            }
            // Order is now
            // ragdollMinVelocity
            // ragdollMaxVelocity
            // ragdollFrames.Count
            // boneCount
            // ragdollFrames

            int boneCount = 0;

            if (versionMinor >= 7) {
                ragdollMinVelocity = ReadVector3(bin);
                ragdollMaxVelocity = ReadVector3(bin);

                int ragdollCount = bin.ReadUInt16();
                boneCount = bin.ReadUInt16();
                float[] timestamps = frameTimestamps.GetRange(frameTimestamps.Count - ragdollCount, ragdollCount).ToArray();

                Vector3[] poss = DecodePositions(bin, timestamps);
                Vector3[] vels = DecodeVelocities(bin, ragdollCount);
                for (int i = 0; i < ragdollCount; i++) {
                    GhostFrameRagdoll fr;
                    fr.limbs = ReadRagdollBones(bin, ragdollMinVelocity, ragdollMaxVelocity, boneCount);
                    fr.pelvisPosition = poss[i];
                    fr.pelvisVelocity = vels[i];
                    ragdollFrames.Add(fr);
                }
            }

            crashFrameID = bin.ReadInt16();
            if (versionMinor <= 6) {
                ragdollFrameCrash = ReadRagdollFrame(bin, ragdollMinVelocity, ragdollMaxVelocity, true, shouldDecompress);
            } else {
                ragdollFrameCrash.pelvisPosition = ReadVector3(bin);
                ragdollFrameCrash.pelvisVelocity = ReadVector3(bin);
                ragdollFrameCrash.limbs = ReadRagdollBones(bin, ragdollMinVelocity, ragdollMaxVelocity, boneCount);
            }

            int ragdollFinalVelocityCount = bin.ReadInt16();
            if (versionMinor <= 6) {
                ragdollFinalVelocities = new Vector3[ragdollFinalVelocityCount];
                for (int i = 0; i < ragdollFinalVelocityCount; i++) {
                    ragdollFinalVelocities[i] = ReadVector3(bin, ragdollMinVelocity, ragdollMaxVelocity);
                }
                ReadVector3(bin, ragdollMinVelocity, ragdollMaxVelocity);
                ReadVector3(bin, ragdollMinVelocity, ragdollMaxVelocity);
            } else {
                ragdollFinalVelocities = new Vector3[ragdollFinalVelocityCount];
                for (int i = 0; i < ragdollFinalVelocityCount; i++) {                    
                    ragdollFinalVelocities[i] = ReadVector3(bin, ragdollMinVelocity, ragdollMaxVelocity);
                }
            }            
            return true;
        }        
    };
    public struct GhostFrameCar {
        public Vector3 position;
        public Vector3 velocity;
        public Quaternion rotation;
        public Vector3 angularVelocity;
        public float steeringValue;
    }
    public struct GhostFrameRagdoll {
        public struct Bone {
            public Quaternion rotation;
            public Vector3 angularVelocity;
        };
        public Bone[] limbs;
        public Vector3 pelvisPosition;
        public Vector3 pelvisVelocity;
    }

    public static void Create()
    {
        instance = Global.instance.gameObject.AddComponent<GhostVehicle>();
        instance.SetHandlePickupPercentages();

    }

    public Vector3 Interpolate(Vector3 position0, Vector3 velocity0, Vector3 position1, Vector3 velocity1, float t, float frametime)
    {
        float x = (t) * 2.0f - 1.0f;
        float a = (x * x - 1.0f) * 0.25f;
        return Vector3.Lerp(position0, position1, t - a) + velocity1 * frametime * a;
    }

    public Quaternion Interpolate(Quaternion rotation0, Vector3 velocity0, Quaternion rotation1, Vector3 velocity1, float t, float frametime)
    {
        Quaternion a = rotation0;
        Quaternion b = rotation0 * Quaternion.Euler(velocity0 * frametime);
        Quaternion c = rotation1 * Quaternion.Euler(-velocity1 * frametime);
        Quaternion d = rotation1;
        return Quaternion.Slerp(Quaternion.Slerp(a, b, t), Quaternion.Slerp(c, d, t), t);
    }

    void ApplyBoneframe(Rigidbody[] rbs, GhostFrameRagdoll.Bone[] bones1, GhostFrameRagdoll.Bone[] bones2, float interpolation, float frametime)
    {
        Debug.Assert(rbs.Length == bones1.Length);
        Debug.Assert(bones1.Length == bones2.Length);
        for (int i = 0; i < rbs.Length; i++) {
            ApplyBoneframe(rbs[i], bones1[i], bones2[i], interpolation, frametime);
        }
    }

    void ApplyBoneframe(Rigidbody rb, GhostFrameRagdoll.Bone bone1, GhostFrameRagdoll.Bone bone2, float interpolation, float frametime)
    {
        rb.transform.rotation = Interpolate(bone1.rotation, bone1.angularVelocity,
                                            bone2.rotation, bone2.angularVelocity,
                                            interpolation, frametime);
        rb.angularVelocity = Vector3.zero;
        rb.isKinematic = true;
    }

    void GetBoneFrame(Rigidbody[] rbs, ref GhostFrameRagdoll.Bone[] bones)
    {
        Debug.Assert(rbs.Length == bones.Length);
        for (int i = 0; i < rbs.Length; i++) {
            GetBoneFrame(rbs[i], ref bones[i]);
        }
    }

    void GetBoneFrame(Rigidbody rb, ref GhostFrameRagdoll.Bone bone)
    {
        bone.rotation = rb.rotation;
        bone.angularVelocity = rb.angularVelocity;
    }

    void StoreRagdollVelocities(GhostRecording recording, Driver target)
    {
        recording.ragdollFinalVelocities = System.Array.ConvertAll<Rigidbody, Vector3>(target.limbs, (limb) => { return limb.velocity; });
    }

    public static bool PickupsAreSimulated {
        get {
            if (instance == null)
                return false;
            return instance.current.bPickupsAreSimulated;
        }
    }

    internal static byte[] GetCryptoKey()
    {
        byte[] ret = new byte[32];
        for (int i = 0; i < 32; i++) {
            ret[i] = (byte)(maskedKey[i] ^ keyMask[i]);
        }
        return ret;
    }

    public static string GetGhostSavePath()
    {
        if (androidSavePath == null)
        {
#if (UNITY_ANDROID)
            using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (AndroidJavaObject cur = cls.GetStatic<AndroidJavaObject>("currentActivity"))
                    using (AndroidJavaObject file = cur.Call<AndroidJavaObject>("getFilesDir"))
                        androidSavePath = file.Call<string>("getAbsolutePath");
#endif
        }
        return androidSavePath;
    }

    public static bool SaveDataToPath(string filePath, GhostRecording recording)
    {
        try {
            using (FileStream doutput = File.Create(filePath)) {
                instance.current.SaveHeader(doutput);
                MemoryStream memStream = new MemoryStream();
                instance.current.SaveData(memStream);
                memStream.Position = 0;
                DraranorCompression.Compress(memStream, doutput);
                instance.current.SaveFooter(doutput);
                long finalPosition = doutput.Position;
                doutput.Position = 0;
                HMACSHA256 signer = new HMACSHA256(GetCryptoKey());
                byte[] hash = signer.ComputeHash(doutput);
                doutput.Position = finalPosition;
                doutput.Write(hash, 0, hash.Length);
                doutput.Close();
            }
        } catch (Exception e) {
            Analytics.LogException(e, false);
            Debug.LogException(e);
            return false;
        }
        return true;
    }

    public static bool LoadDataFromPath(string filePath, GhostRecording recording)
    {
        bool ret = false;

        try {
            if (!File.Exists(filePath))
                return false;

            using (FileStream input = File.OpenRead(filePath)) {
                ret = recording.LoadData(input);
                input.Close();
            };
        } catch (Exception e) {
            Analytics.LogException(e, false);
            Debug.LogException(e);
            return false;
        }
        return ret;
    }

    public static bool Save()
    {
        if(instance == null) return false;
        if (bOwned == false) return false;
        if (instance.current != null) {
            instance.current.pickupsOnField = new List<int>(instance.pickupsOnField);
            instance.current.pickupsClaimed = new List<GhostPickup>(instance.pickupsClaimed);
            instance.current.trafficSeeds = new List<int>(instance.trafficSeeds);
        }
        string path = GetGhostSavePath() + "/ghost";

        return SaveDataToPath(path + ".dat", instance.current);
    }

    public static bool Load(string name = DefaultGhostName,bool overwriteBest = false, bool owned = true)
    {
        if(instance == null) return false;
        bOwned = owned;
        string path = GetGhostSavePath() + "/ghost";
        instance.loaded = null;
        GhostRecording newLoaded = new GhostRecording();
        bool ret = LoadDataFromPath(path + ".dat", newLoaded);
        instance.loaded = ret ? newLoaded : new GhostRecording();
        if (ret) {
            instance.loaded.ghostName = name;
            if (overwriteBest && ret) {
                if (instance.best == null) {
                    instance.best = new GhostRecording();
                }

                instance.ShiftData(ref instance.loaded, ref instance.best);            
            }
            if (instance.current == null) {
                instance.current = new GhostRecording();
            }
        }
        return ret;
    }

    public static void MakeLoadedCurrent()
    {
        if (instance == null) return;
        if (instance.bShouldUpdate) return;
        UseThisReplay(instance.loaded);
    }

    public static void MakeBestCurrent()
    {
        if (instance == null) return;
        if (instance.bShouldUpdate) return;
        UseThisReplay(instance.best);
    }
    // PICKUPS

    public static int GetNextPickup()
    {
        if (!UsingGhostForReplay() && !ChallengingGhost() && !bReplayNext && !bChallengeNext) return -1;
        if (instance.pickupsOnField.Count > instance.pickupOnFieldCurrent)
            return instance.pickupsOnField[instance.pickupOnFieldCurrent++];

        return -1;
    }

    public static void AddPickup(int i)
    {

        instance.pickupsOnField.Add(i);
        instance.pickupOnFieldCurrent++;
    }

    public static void AddClaimedPickup(int pickupid, float duration)
    {
        GhostPickup item = new GhostPickup();
        item.duration = duration;
        item.pickupIndex = pickupid;
        item.timestamp = Time.time - instance.current.timestampForStart;
        instance.pickupsClaimed.Add(item);
        instance.pickupClaimedCurrent++;
    }

    public void UpdateClaimedPickups()
    {
        if(!current.bPickupsAreSimulated) return;
        float timestamp = Time.time - instance.current.timestampForStart;
        while (pickupClaimedCurrent < pickupsClaimed.Count && pickupsClaimed[pickupClaimedCurrent].timestamp < timestamp) {
            GhostPickup item = pickupsClaimed[pickupClaimedCurrent];
            PickupManager.ApplyPickup(item.pickupIndex, item.duration);
            pickupClaimedCurrent++;
        }
    }

    // TRAFFIC

    public static int GetNextTrafficSeed()
    {
        if (!UsingGhostForReplay() && !ChallengingGhost() && !bReplayNext && !bChallengeNext) return -1;
        if (instance.trafficSeeds.Count > instance.trafficSeedCurrent)
            return instance.trafficSeeds[instance.trafficSeedCurrent++];

        return -1;
    }

    public static void AddTrafficSeed(int i)
    {
        instance.trafficSeeds.Add(i);
        instance.trafficSeedCurrent++;
    }

    void Start() {
        Vehicle.onVehicleCrashNotifyGhostRecording += RecordPlayerCrash;
        Driver.onStopRecordingGhost += PlayerStopRecording;
        Driver.OnBecameRestedForGhost += NotifyOnRested;
        TrafficSpawner.onGetSeed += HandleGetTrafficSeed;
        CrashEffectPickup.onHandleGetSeedForCrashEffectPickup += HandleGetSeedForCrashEffectPickup;
        CrashEffectPickup.onHandleGetReplayCrashEffect += HandleGetReplayCrashEffect;
        CrashEffectPickup.onHandleSetReplayCrashEffect += HandleSetReplayCrashEffect;
        GameManager.onGameStarted += NotifyOnGameStart;
    }

     void NotifyOnRested()
    {
        if (!RecordingGhost() && !ChallengingGhost())
            return;
        if (current.torsoRestedTimestamp < 0) {
            float timestamp = Time.time - current.timestampForStart;
            current.torsoRestedTimestamp = timestamp;
        }
    }

    void RecordFrame()
    {
        float timestamp = Time.time - current.timestampForStart;
        current.timeTillNextFrame -= Time.deltaTime;
        if (current.timeTillNextFrame < 0) {
            if (current.frameCount == 0) {
                current.timestampForStart = Time.time;
                timestamp = 0;
            }

            if (current.crashFrameID == -1 && current.crashTimestamp > 0) {
                current.crashFrameID = current.frameCount;
            }

            Vehicle target = GameManager.instance.playerVehicle;
            GhostFrameCar frame;
            frame.position = target.rBody.worldCenterOfMass;
            frame.velocity = target.rBody.velocity;
            frame.rotation = target.rBody.rotation;
            frame.angularVelocity = target.rBody.angularVelocity;
            frame.steeringValue = InputManager.steeringInputValue;
            current.carFrames.Add(frame);
            if (current.crashFrameID != -1) {
                Driver driver = GameManager.instance.playerVehicle.myDriver;
                GhostFrameRagdoll ragdoll;
                ragdoll = new GhostFrameRagdoll();
                ragdoll.limbs = new GhostFrameRagdoll.Bone[driver.limbs.Length];
                GetBoneFrame(driver.limbs, ref ragdoll.limbs);
                ragdoll.pelvisPosition = driver.pelvis.position;
                ragdoll.pelvisVelocity = driver.pelvis.velocity;
                current.ragdollFrames.Add(ragdoll);
                StoreRagdollVelocities(instance.current, driver);
            }

            current.frameTimestamps.Add(timestamp);
            while (current.timeTillNextFrame < 0)
                current.timeTillNextFrame += frameInterval;
            current.frameCount++;
        }
    }

    Vector3 GetVelocity(Vector3 o, Vector3 d, float frametime)
    {
        return (d - o) * (1.0f / frametime);
    }

    void EndGhostPlayback(Vehicle target, GhostRecording recording)
    {
        List<GhostFrameCar> fr = recording.carFrames;
        List<GhostFrameRagdoll> rd = recording.ragdollFrames;
        if (state != State.Challenging) {
            target.myDriver.CreateDizzyStars();
        }
        GhostFrameCar last = fr[fr.Count-1];
        Rigidbody rigidbody = target.rBody;
        rigidbody.isKinematic = false;
        target.inputvalue = 0.0f;
        rigidbody.velocity = last.velocity;
        rigidbody.angularVelocity = last.angularVelocity;
        if (rd.Count > 0) {
            for (int j = 0; j < target.myDriver.limbs.Length; j++) {
                target.myDriver.limbs[j].isKinematic = false;
            }
            if (ChallengingGhost())
            {
                Collider[] childColliders = ghostVehicle.myDriver.pelvis.GetComponentsInChildren<Collider>();
                for (int j = 0; j < childColliders.Length; j++)
                {
                    childColliders[j].enabled = true;
                }
            }
            GhostFrameRagdoll final = rd[rd.Count - 1];
            target.myDriver.pelvis.velocity = final.pelvisVelocity;
            for(int i = 0; i < GameManager.instance.playerVehicle.myDriver.limbs.Length; i++) {
                target.myDriver.limbs[i].angularVelocity = final.limbs[i].angularVelocity;
                target.myDriver.limbs[i].velocity = recording.ragdollFinalVelocities[i];
            }
        }
    }

    void PlayFrame(Vehicle target, GhostRecording recording) {
        List<GhostFrameCar> fr = recording.carFrames;
        List<GhostFrameRagdoll> rd = recording.ragdollFrames;
        List<float> timestamps = recording.frameTimestamps;
        float realtime = 0f;

        if (fr.Count - 1 > recording.frameCount) {
            realtime = Time.time - recording.timestampForStart;
            while (timestamps[recording.frameCount] < realtime && fr.Count - 1 > recording.frameCount) {
                recording.frameCount++;
            }
        } else {
            realtime = timestamps[recording.frameCount];
        }
        float width = timestamps[recording.frameCount] - timestamps[recording.frameCount-1];
        float interpolation = (realtime - timestamps[recording.frameCount-1]) / width;

        if (!HaveWeFinishedPlaying(recording)) {
            GhostFrameCar last = fr[recording.frameCount - 1];
            GhostFrameCar next = fr[recording.frameCount];
            Rigidbody rigidbody = target.rBody;
            Vector3 lerpedPosition = Interpolate(last.position, last.velocity, next.position, next.velocity, interpolation, width);
            Quaternion lerpedRotation = Interpolate(last.rotation, last.angularVelocity, next.rotation, next.angularVelocity, interpolation, frameInterval);
            rigidbody.transform.position = lerpedPosition - lerpedRotation * rigidbody.centerOfMass;
            rigidbody.transform.rotation = lerpedRotation;

            target.inputvalue = Mathf.Lerp(last.steeringValue, next.steeringValue, interpolation);
            rigidbody.velocity = Vector3.Lerp(last.velocity, next.velocity, interpolation);
            rigidbody.angularVelocity = Vector3.Lerp(last.angularVelocity, next.angularVelocity, interpolation);
        }

        if (HaveWeCrashed(recording) && !HaveWeFinishedPlaying(recording)) {
            target.Crash(Vector3.zero, Quaternion.identity, true, false);
            if (rd.Count > 0) {
                int j = recording.frameCount - 1 - recording.crashFrameID;
                int k = recording.frameCount - recording.crashFrameID;
                GhostFrameRagdoll last;
                GhostFrameRagdoll next;
                float lerpParam = interpolation;
                float lerpWidth = width;
                if(j >= 0) {
                    last = rd[j];
                    next = rd[k];
                } else {
                    last = recording.ragdollFrameCrash;
                    next = rd[0];
                    lerpParam = ((realtime - recording.crashTimestamp) / (timestamps[recording.crashFrameID] - recording.crashTimestamp));
                    lerpWidth = timestamps[recording.crashFrameID] - recording.crashTimestamp;
                }
                target.myDriver.pelvis.transform.position = Interpolate(last.pelvisPosition, last.pelvisVelocity, next.pelvisPosition, next.pelvisVelocity, lerpParam, lerpWidth);
                ApplyBoneframe(target.myDriver.limbs, last.limbs, next.limbs, lerpParam, lerpWidth);
            }
        }

        if (state == State.Playing && !bTorsoRested && recording.torsoRestedTimestamp > 0 && realtime > recording.torsoRestedTimestamp) {
            bTorsoRested = true;
            if(Driver.OnBecameRested != null)
                Driver.OnBecameRested();
        }
        
        if (HaveWeFinishedPlaying(recording)) {
            if (!bPlaybackOver) {
                EndGhostPlayback(target, recording);
                bPlaybackOver = true;
                if(ChallengingGhost()) {
                    GameObject collisionBody = ghostVehicle.transform.Find("Body/Collision").gameObject;
                    collisionBody.SetActive(true);
                    Collider[] body = collisionBody.GetComponentsInChildren<Collider>();
                    Collider[] car = GameManager.instance.playerVehicle.GetComponentsInChildren<Collider>();
                    for (int i = 0; i < body.Length; i++)
                    {
                        body[i].enabled = true;
                        for (int j = 0; j < car.Length; j++)
                        {
                            Physics.IgnoreCollision(body[i], car[j]);
                        }
                    }
                }
            }
        } else {
            bPlaybackOver = false;
        }
    }

    void PlayMarker()
    {
        GhostRecording last = this.last;
        List<GhostFrameCar> fr = last.carFrames;
        List<float> timestamps = last.frameTimestamps;
        float realtime = 0f;

        if (fr.Count - 1 > last.frameCount)
        {
            realtime = Time.time - last.timestampForStart;
            while (timestamps[last.frameCount] < realtime && fr.Count - 1 > last.frameCount)
            {
                last.frameCount++;
            }
        }
        else
        {
            realtime = timestamps[last.frameCount];
        }
        float width = timestamps[last.frameCount] - timestamps[last.frameCount - 1];
        float interpolation = (realtime - timestamps[last.frameCount - 1]) / width;

        GhostFrameCar l = fr[last.frameCount - 1];
        GhostFrameCar n = fr[last.frameCount];
        vehicleMarker.transform.position = Interpolate(l.position, l.velocity, n.position, n.velocity, interpolation, width);
    }

    public static void NotifyOnGameStart()
    {
        if (instance == null) return;
        if (instance.current != null)
        {
            instance.current.timestampForStart = Time.time;
        }
        if (instance.last != null)
        {
            instance.last.timestampForStart = Time.time - 0.5f;
        }

        instance.bShouldUpdate = true;
    }

    public static void NotifyOnGameEnd(bool shouldCacheReplay = false)
    {
        if (instance == null) return;
        if (instance.bShouldUpdate)
        {
            instance.bShouldUpdate = false;
            if (shouldCacheReplay)
            {
                CacheBestReplay();
            }
            else
            {
                ClearBestReplay();
            }
        }
    }

    void Update() {
        if (ChallengingGhost()) {
            UpdateChallengeFeedbackText();
        }
        if (UsingGhostForReplay()) {
            UpdateReplayFeedbackText();
        }

        if (!bShouldUpdate) return;

        if (state == State.Idle) return;
        if (state == State.Playing || state == State.Challenging) {
            if(state == State.Challenging && bUsingGhostMarker) {
                PlayMarker();
            } else {
                Vehicle target = (state == State.Playing) ? GameManager.instance.playerVehicle : ghostVehicle;
                GhostRecording r = (state == State.Playing) ? current : last;
                PlayFrame(target, r);
            }
            if(state == State.Playing) {
                UpdateClaimedPickups();
            }
        }
        if (state == State.Recording || state == State.Challenging) {
            if(!bStopRecording) RecordFrame();
            instance.current.distance = GameData.travelledDistance;
        }
    }

    void ClearData(ref GhostRecording rec, bool destroyLastGhost = true) {
        rec = new GhostRecording();

        GameManager.instance.playerVehicle.rBody.isKinematic = false;

        if (instance.ghostVehicle != null && destroyLastGhost) {
            instance.ghostVehicle = null; 
        }
        if (instance.vehicleMarker != null && destroyLastGhost) {
            instance.vehicleMarker = null;
        }
    }

    void ShiftData(ref GhostRecording src, ref GhostRecording dest) {
        dest.carFrames = new List<GhostFrameCar>(src.carFrames);
        dest.ragdollFrames = new List<GhostFrameRagdoll>(src.ragdollFrames);
        dest.ragdollFrameCrash = src.ragdollFrameCrash;

        dest.pickupsOnField = new List<int>(src.pickupsOnField);
        dest.pickupsClaimed = new List<GhostPickup>(src.pickupsClaimed);

        dest.trafficSeeds = new List<int>(src.trafficSeeds);

        dest.crashEffectReplayPickups = new List<int>(src.crashEffectReplayPickups);

        dest.frameTimestamps = new List<float>(src.frameTimestamps);
        dest.crashFrameID = src.crashFrameID;
        dest.crashTimestamp = src.crashTimestamp;
        dest.vehicleID = src.vehicleID;
        dest.driverID = src.driverID;        
        dest.costumeID = src.costumeID;
        dest.seed = src.seed;
        dest.themeID = src.themeID;
        dest.distance = src.distance;        
        dest.torsoRestedTimestamp = src.torsoRestedTimestamp;

        for(int i = 0; i < 4; i++) {
            dest.specialAbilities.data[i] = src.specialAbilities.data[i];
            dest.specialAbilitiesOwned.data[i] = src.specialAbilitiesOwned.data[i];
	        dest.adRewardAbilities.data[i] = src.adRewardAbilities.data[i];
        }

        dest.CrashEffectPickupStartIter = src.CrashEffectPickupStartIter;

        dest.ragdollFinalVelocities = src.ragdollFinalVelocities;
        dest.bBigHead = src.bBigHead;

        dest.ghostName = src.ghostName;

        dest.bPickupsAreSimulated = src.bPickupsAreSimulated;
    }

    void SetCurrentForRecording(bool isRecording, bool isPlaying = false) {
        Vehicle target = GameManager.instance.playerVehicle;        
        target.rBody.isKinematic = !isRecording;

        current.timeTillNextFrame = 0;
        current.timestampForStart = Time.time;

        if (isRecording) {
            current.frameCount = 0;
            current.crashFrameID = -1;
            current.crashTimestamp = 0;
            current.vehicleID = GameData.GetVehicle();
            current.driverID = GameData.GetDriver();
            current.costumeID = GameData.GetCostume(current.driverID);            
            if (isPlaying)
                current.seed = last.seed;
            else
                current.seed = WorldBuilder.rngSeed;
            current.themeID = ThemeInfo.currentIndex;
            current.bBigHead = target.myDriver.bBigHead;
            current.crashEffectReplayPickups.Clear();
            current.crashEffectReplayPickupsCurrent = 0;
        } else {
            if (current.bBigHead)
                target.myDriver.BigHeadMode(false);
            current.frameCount = 1;
            current.crashEffectReplayPickupsCurrent = 0;
        }
        if (isRecording && !isPlaying) {
            pickupsOnField.Clear();
            pickupsClaimed.Clear();
            trafficSeeds.Clear();
        } else {
            pickupsOnField = new List<int>(current.pickupsOnField);
            pickupsClaimed = new List<GhostPickup>(current.pickupsClaimed);
            trafficSeeds = new List<int>(current.trafficSeeds);
        }

        trafficSeedCurrent = 0;
        pickupOnFieldCurrent = 0;
        pickupClaimedCurrent = 0;

        target.bGhost = !isRecording;
        target.myDriver.bGhost = !isRecording;

        instance.bStopRecording = false;
        instance.bTorsoRested = false;
    }

    public static void SetupRecordMode() {
        if (instance == null) return;
        instance.state = State.Recording;
        if (instance.current == null) {
            instance.current = new GhostRecording();
        } else {
            instance.ClearData(ref instance.current);
        }
        instance.SetCurrentForRecording(true);
    }

    public static void SetupPlayMode()
    {
        if (instance == null) return;
        Debug.Assert(instance.current != null);
        instance.state = State.Playing;
        instance.current.pickupsOnField = new List<int>(instance.pickupsOnField);
        instance.current.pickupsClaimed = new List<GhostPickup>(instance.pickupsClaimed);
        instance.current.trafficSeeds = new List<int>(instance.trafficSeeds);
        instance.SetCurrentForRecording(false);

        instance.ClearFeedbackText();
    }

    private void SetupGhostVehicle()
    {
        GameObject ghostPrefab = (GameObject)Resources.Load(VehicleInfoSet.instance.data[instance.current.vehicleID].GetPrefabGhostPath(), typeof(GameObject));
        GameObject ghostObj = GameManager.instance.CreateGhost(ghostPrefab);
        ghostVehicle = ghostObj.GetComponent<Vehicle>();
        ghostVehicle.SetDriverIndex(current.driverID);
        if(ghostVehicle.isBike) {
            ghostVehicle.vehicleInfo = VehicleInfoSet.instance.data[instance.current.vehicleID];
        }
        ghostVehicle.transform.position = GameManager.instance.startPos;
        ghostVehicle.MoveVehicle(GameManager.instance.startPos, Quaternion.identity);
        ghostVehicle.rBody.isKinematic = true;

        GameObject collisionBody = ghostVehicle.transform.Find("Body/Collision").gameObject;
        collisionBody.SetActive(false);
        WheelCollider[] ghostWheels = ghostVehicle.GetComponentsInChildren<WheelCollider>();
        Collider[] ghostCar = GameManager.instance.playerVehicle.GetComponentsInChildren<Collider>();
        
        for (int i = 0; i < ghostWheels.Length; i++)
        {
            ghostWheels[i].enabled = true;
            for (int j = 0; j < ghostCar.Length; j++)
            {
                Physics.IgnoreCollision(ghostWheels[i], ghostCar[j]);
            }
        }

        GameObject ghostShield = ghostVehicle.transform.Find("Body/FX/ShieldFX").gameObject;
        ghostShield.SetActive(false);

        ghostVehicle.bGhost = true;
        ghostVehicle.myDriver.bGhost = true;
        ghostVehicle.myDriver.ApplyCostume();
        if (current.bBigHead) ghostVehicle.myDriver.BigHeadMode(false);

        Collider[] childColliders = ghostVehicle.myDriver.pelvis.GetComponentsInChildren<Collider>();        
        for (int i = 0; i < childColliders.Length; i++) {
            childColliders[i].enabled = false;
        }        
    }

    private void SetupGhostMarker()
    {
        GameObject ghostPrefab = (GameObject)Resources.Load("FailyBrakes/VehicleMarker", typeof(GameObject));
        vehicleMarker = GameManager.instance.CreateGhost(ghostPrefab);
        vehicleMarker.transform.position = GameManager.instance.startPos;
    }

    public static void SetupChallengeMode()
    {
        if (instance == null) return;
        if (instance.current == null) {
            SetupRecordMode();
            return;
        }

        if(instance.bUsingGhostMarker) {
            instance.SetupGhostMarker();
        } else {
            instance.SetupGhostVehicle();
        }

        instance.state = State.Challenging;
        if (instance.last == null) {
            instance.last = new GhostRecording();
        }

        instance.current.pickupsOnField = new List<int>(instance.pickupsOnField);
        instance.current.pickupsClaimed = new List<GhostPickup>(instance.pickupsClaimed);
        instance.current.trafficSeeds = new List<int>(instance.trafficSeeds);

        instance.ShiftData(ref instance.current, ref instance.last);
        instance.ClearData(ref instance.current, false);


        instance.current.pickupsOnField = new List<int>(instance.pickupsOnField);
        instance.current.pickupsClaimed = new List<GhostPickup>(instance.pickupsClaimed);
        instance.current.trafficSeeds = new List<int>(instance.trafficSeeds);

        instance.current.CrashEffectPickupStartIter = instance.last.CrashEffectPickupStartIter;

        instance.SetCurrentForRecording(true, true);

        instance.last.frameCount = 1;
        instance.last.timeTillNextFrame = 0;
        instance.last.timestampForStart = Time.time;

        instance.ClearFeedbackText();
    }

    public static void ApplyGhostVehicleAbilities(VehicleAbilityManager vam)
    {
        if (!UsingGhostForReplay() || PickupsAreSimulated)
            return;

        GhostRecording.SpecialAbilities abilities;
        abilities = new GhostRecording.SpecialAbilities();
        GhostRecording.SpecialAbilities abilitiesOwned;
        abilitiesOwned = new GhostRecording.SpecialAbilities();
        GhostRecording.AdRewardAbilities adRewardAbilities;
        adRewardAbilities = new GhostRecording.AdRewardAbilities();

        ResetSpecialAbilities(ref abilities, ref abilitiesOwned, ref adRewardAbilities);
        if (GetGhostSpecialAbilities(ref abilities, ref abilitiesOwned, ref adRewardAbilities)) {
            for(int i = 0; i < 4; i++) {
                if (abilitiesOwned.data[i])
                    vam.GetAbility(i).DoublePower();
            }
            if(abilities.data[3]) {
                vam.ActivateAbility(Vehicle.Ability.LMG);
            }
            if(abilities.data[1]) {
                vam.ActivateAbility(Vehicle.Ability.Shield);
            }
            if(abilities.data[0]) {
                vam.ActivateAbility(Vehicle.Ability.Missiles);
            }
            if(abilities.data[2]) {
                vam.ActivateAbility(Vehicle.Ability.Armor, 3);
            }
            for(int abilityIndex = 0; abilityIndex < 4; abilityIndex++) {
		        if (adRewardAbilities.data[abilityIndex] > 0.0f) {
			        PickupManager.SetNextPickupDistance((Vehicle.Ability)abilityIndex);
			        vam.GetAbility(abilityIndex).ActivateAdRewardAbility(adRewardAbilities.data[abilityIndex]);
		        }
	        }
        }
    }

    public static bool UsingGhostForReplay()
    {
        return instance != null && instance.state == State.Playing;
    }

    public static bool ChallengingGhost()
    {
        return instance != null && instance.state == State.Challenging;
    }

    public static float GetChallengeGhostDistance()
    {
        if (instance == null)
            return 0;
        if (instance.last == null)
            return 0;
        return instance.last.distance;
    }

    public static bool RecordingGhost()
    {
        return instance != null && instance.state == State.Recording;
    }

    static bool HaveWeCrashed(GhostRecording target) {
        if (target.crashTimestamp != 0 && Time.time - target.timestampForStart > target.crashTimestamp) return true;
        return false;
    }

    static bool HaveWeFinishedPlaying(GhostRecording target) {
        if (target.carFrames.Count - 1 == target.frameCount) return true;
        return false;
    }

    public static void StartRun()
    {
        if (instance == null) return;
        if (bChallengeNext)
        {
            bOwned = true;
            SetupChallengeMode();
        }
        else if (bReplayNext) {
            SetupPlayMode();
            HUDManager.instance.GoToScreen(HUDManager.Screen.Crashed);
            CommonScreen.instance.HideUI();
        }
        else {
            bOwned = true;
            SetupRecordMode();
        }
        bChallengeNext = false;
        bReplayNext = false;
    }

    public static void UseThisReplay(GhostRecording recording) {
        if (instance == null || recording == null) return;
        instance.ShiftData(ref recording, ref instance.current);
        instance.pickupsOnField = new List<int>(recording.pickupsOnField);
        instance.pickupsClaimed = new List<GhostPickup>(recording.pickupsClaimed);
        instance.trafficSeeds = new List<int>(recording.trafficSeeds);
    }

    public static void CacheBestReplay() {
        if (instance == null || UsingGhostForReplay() || instance.current == null || !bOwned) return;

        if (instance.current != null)
        {
            instance.current.pickupsOnField = new List<int>(instance.pickupsOnField);
            instance.current.pickupsClaimed = new List<GhostPickup>(instance.pickupsClaimed);
            instance.current.trafficSeeds = new List<int>(instance.trafficSeeds);
        }

        if (instance.best == null || instance.best.distance < instance.current.distance) {
            if (instance.best == null) {
                instance.best = new GhostRecording();
            }
            instance.ShiftData(ref instance.current, ref instance.best);
        }
    }

    public static void ClearBestReplay() {
        if (instance == null) return;
        instance.best = null;
    }

    public static void ApplyWorldBuilderSeed()
    {
        if (instance == null || instance.current == null) {
            WorldBuilder.rngSeed = -1;
            return;
        }
        if(bChallengeNext || bReplayNext) {
            WorldBuilder.rngSeed = instance.current.seed;
        } else {
            WorldBuilder.rngSeed = -1;
        }
    }

    int BeforeHandlePickupPercentages() {
        if (UsingGhostForReplay() || ChallengingGhost() || bReplayNext || bChallengeNext) {
            return GetNextPickup();
        } else {
            return -1;
        }
    }

    void AfterHandlePickupPercentages(int id)
    {
        AddPickup(id);
    }

    int HandleGetTrafficSeed() {
        if (UsingGhostForReplay() || ChallengingGhost() || bReplayNext || bChallengeNext) {
            return GetNextTrafficSeed();
        }
        return -1;
    }

    public void SetHandlePickupPercentages() {
        PickupManager.onHandlePercentilesAfter = instance.AfterHandlePickupPercentages;
        PickupManager.onHandlePercentilesBefore = instance.BeforeHandlePickupPercentages;
    }

    public static int GetThemeForGhost() {
        if(instance == null || instance.current == null) return -1;
        if(bChallengeNext) return instance.current.themeID; // Seeds generated using normal mode will be used for challenge mode etc
        if(bReplayNext) return instance.current.themeID;
        return -1;
    }

    public void RecordPlayerCrash()
    {
        if (instance == null)
            return;
        float timestamp = Time.time - current.timestampForStart;
        current.crashTimestamp = timestamp;
        Driver driver = GameManager.instance.playerVehicle.myDriver;
        instance.current.ragdollFrameCrash.limbs = new GhostFrameRagdoll.Bone[driver.limbs.Length];
        GetBoneFrame(driver.limbs, ref instance.current.ragdollFrameCrash.limbs);
        instance.current.ragdollFrameCrash.pelvisPosition = driver.pelvis.position;
        instance.current.ragdollFrameCrash.pelvisVelocity = driver.pelvis.velocity;
        StoreRagdollVelocities(instance.current, driver);
    }

    public void PlayerStopRecording()
    {
        if (instance == null)
            return;
        instance.bStopRecording = true;
    }

    public static float GetBestGhostDistance()
    {
        if (instance == null)
            return 0;        
        if (instance.best != null)
            return instance.best.distance;
        return 0;
    }

    public static float GetCurrentGhostDistance()
    {
        if (instance == null)
            return 0;
        if (instance.current != null)
            return instance.current.distance;
        return 0;
    }

    public static float GetLastGhostDistance()
    {
        if (instance == null)
            return 0;
        if (instance.last != null)
            return instance.last.distance;
        return 0;
    }

    public static bool GetGhostSpecialAbilities(ref GhostRecording.SpecialAbilities abilities, ref GhostRecording.SpecialAbilities abilitiesOwned, ref GhostRecording.AdRewardAbilities adAbilities)
    {
        if (instance == null)
            return false;
        if(UsingGhostForReplay() && instance.current != null && !instance.current.bPickupsAreSimulated) {
            for(int i = 0; i < 4; i++) {
                abilities.data[i] = instance.current.specialAbilities.data[i];
                abilitiesOwned.data[i] = instance.current.specialAbilitiesOwned.data[i];
                adAbilities.data[i] = instance.current.adRewardAbilities.data[i];
            }
            return true;
        }
        return false;
    }

    public static void SetGhostSpecialAbilities(GhostRecording.SpecialAbilities abilities, GhostRecording.SpecialAbilities abilitiesOwned, GhostRecording.AdRewardAbilities adAbilities)
    {
        if (instance == null)
            return;
        if (ChallengingGhost() || RecordingGhost()) {
            if (instance.current != null) {
                for (int i = 0; i < 4; i++) {
                    instance.current.specialAbilities.data[i] = abilities.data[i];
                    instance.current.specialAbilitiesOwned.data[i] = abilitiesOwned.data[i];
	                instance.current.adRewardAbilities.data[i] = adAbilities.data[i];
                }
            }
        }
    }

    public void HandleGetSeedForCrashEffectPickup(ref int seed, int range)
    {
        if (RecordingGhost())
        {            
            seed = UnityEngine.Random.Range(0, range);
            current.CrashEffectPickupStartIter = seed;
        }
        else
        {
            seed = current.CrashEffectPickupStartIter;
        }
    }

    public int HandleGetReplayCrashEffect() {
        if (UsingGhostForReplay() && current.crashEffectReplayPickups.Count > current.crashEffectReplayPickupsCurrent)
        {
            return current.crashEffectReplayPickups[current.crashEffectReplayPickupsCurrent++];
        }
        return -1;
    }

    public static void ResetSpecialAbilities(ref GhostRecording.SpecialAbilities specialAbilities, ref GhostRecording.SpecialAbilities specialAbilitiesOwned, ref GhostRecording.AdRewardAbilities adRewardAbilities)
    {
        specialAbilities.data = new bool[4];
        specialAbilitiesOwned.data = new bool[4];
        adRewardAbilities.data = new float[4];
        for (int i = 0; i < 4; i++)
        {
            specialAbilities.data[i] = false;
            specialAbilitiesOwned.data[i] = false;
	        adRewardAbilities.data[i] = 0.0f;
        }
    }

    public void HandleSetReplayCrashEffect(int i)
    {
        if (!UsingGhostForReplay())
        {
            current.crashEffectReplayPickups.Add(i);
        }
    }

    private void ClearFeedbackText() {
        instance.HaveShownFeedback[0] = false;
        instance.HaveShownFeedback[1] = false;
        instance.HaveShownFeedback[2] = false;
    }

    private void UpdateChallengeFeedbackText() {
        if (!ChallengingGhost()) return;

        if(GameManager.gameStarted && !HaveShownFeedback[0]) {            
            if(last.ghostName.CompareTo(DefaultGhostName) == 0)
                CommonScreen.instance.DisplayFeedbackText(Translation.Get("ghosts.yourghost.start"));
            else
                CommonScreen.instance.DisplayFeedbackText(string.Format(Translation.Get("ghosts.player.start"), last.ghostName));            
            HaveShownFeedback[0] = true;
        }
        if(GameData.travelledDistance > last.distance && !HaveShownFeedback[1]) {                        
            if (last.ghostName.CompareTo(DefaultGhostName) == 0)
                CommonScreen.instance.DisplayFeedbackText(Translation.Get("ghosts.yourghost.defeated"));
            else
                CommonScreen.instance.DisplayFeedbackText(string.Format(Translation.Get("ghosts.player.defeated"), last.ghostName));

            HaveShownFeedback[1] = true;
            HaveShownFeedback[2] = true; // show win feedback, unless player manages to fall back behind ghost
        }
        if(GameManager.instance.playerVehicle.myDriver.starsCreated && !GameManager.gameOver && GameData.travelledDistance < last.distance && !HaveShownFeedback[2]) {            
            if (last.ghostName.CompareTo(DefaultGhostName) == 0)
                CommonScreen.instance.DisplayFeedbackText(Translation.Get("ghosts.yourghost.wins"));
            else
                CommonScreen.instance.DisplayFeedbackText(string.Format(Translation.Get("ghosts.player.wins"), last.ghostName));

            HaveShownFeedback[1] = true;
            HaveShownFeedback[2] = true;
        }
    }

    private void UpdateReplayFeedbackText() {
        if (!UsingGhostForReplay()) return;

        if(GameManager.gameStarted && !HaveShownFeedback[0]) {            
            CommonScreen.instance.DisplayFeedbackText(Translation.Get("ghosts.replay"));
            HaveShownFeedback[0] = true;
        }
    }

    public static int GetReplayVehicle() {
        if(instance == null) return 0;
        return instance.current.vehicleID;
    }

    public static int GetReplayDriver() {
        if(instance == null) return 0;
        return instance.current.driverID;
    }

    public static int GetReplayCostume() {
        if(instance == null) return 0;
        return instance.current.costumeID;
    }

    public static string GetLoadedGhostCar() {
        if(instance == null) return string.Empty;
        if(instance.loaded == null) return string.Empty;
        VehicleInfo carInfo = VehicleInfoSet.instance.data[instance.loaded.vehicleID];
        return carInfo.label;
    }

    public static string GetLoadedGhostTheme() {
        if(instance == null) return string.Empty;
        if(instance.loaded == null) return string.Empty;
        if(instance.loaded.themeID == -1) {
            return "Random";
        }
        return Translation.Get(ThemeInfoSet.instance.data[instance.loaded.themeID].themeUIname);
    }
}
