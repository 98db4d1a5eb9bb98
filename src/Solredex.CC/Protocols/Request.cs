/*
 * Builds request packets in a caller-supplied buffer. Request writes the common header and then
 * calls SerializeBody, where each subclass appends its own body. The version, type, flags and
 * sequence are fixed at construction. SessionKey, UserIdentity and the body properties must be set
 * before Serialize is called.
 */
using System;
using System.IO;

using Solredex.CC.Protocol;

namespace Solredex.CC.Protocols
{
    /// <summary> 请求包的公共头。整个包均为小端序：
    /// <code>
    /// 偏移  长度  字段
    /// 0     2     Version
    /// 2     2     Type (ProtocolsType)
    /// 4     2     Flags
    /// 6     4     Sequence
    /// 10    4     SessionKey
    /// 14    1     UserIdentity 的长度 n
    /// 15    n     UserIdentity (ASCII)
    /// 15+n        包体，见各请求类
    /// </code>
    /// </summary>
    public abstract class Request
    {
        private readonly Version version;
        private readonly UInt16 type;
        private readonly Flags flags;
        private readonly UInt32 sequence;

        protected Request(Version version, UInt32 sequence, UInt16 type, Flags flags)
        {
            this.version = version;
            this.sequence = sequence;
            this.type = type;
            this.flags = flags;
        }

        public UInt32 SessionKey { get; set; }
        public byte[] UserIdentity { get; set; }

        /// <summary> 把包写入 buffer 的 offset 处，返回包长
        /// </summary>
        public int Serialize(byte[] buffer, int offset)
        {
            // The MemoryStream wraps the caller's buffer from offset onward and cannot grow.
            // Writing past the end throws NotSupportedException. Position counts from offset, so
            // the final Position equals the packet length.
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream(buffer, offset, buffer.Length - offset)))
            {
                writer.Write((UInt16)version);
                writer.Write(type);
                writer.Write((UInt16)flags);
                writer.Write(sequence);
                writer.Write(SessionKey);
                WriteBytes(writer, UserIdentity);
                SerializeBody(writer);
                // For example, a 5-byte UserIdentity gives a 20-byte header. An ActiveStateRequest
                // with a 3-byte target adds 4+1+3, so Serialize returns 28.
                return (int)writer.BaseStream.Position;
            }
        }

        protected abstract void SerializeBody(BinaryWriter writer);

        protected static void WriteBytes(BinaryWriter writer, byte[] bytes)
        {
            // The length prefix is a single byte, so arrays must be at most 255 bytes long; a null
            // array throws.
            writer.Write((byte)bytes.Length);
            writer.Write(bytes);
        }
    }

    /// <summary> 分组数据请求 (ProtocolsType.GroupDataRequest)。包体：
    /// <code>
    /// 2     GroupCount
    /// 24 x GroupCount  每组 8 字节 Int64 组 ID、16 字节 UTF-16 组名（不足补 0）
    /// </code>
    /// </summary>
    public class GroupDataRequest : Request
    {
        public GroupDataRequest(Version version, UInt32 sequence, Flags flags)
            : base(version, sequence, (UInt16)ProtocolsType.GroupDataRequest, flags)
        {
        }

        public UInt16 GroupCount { get; set; }
        public byte[] GroupData { get; set; }

        protected override void SerializeBody(BinaryWriter writer)
        {
            writer.Write(GroupCount);
            // Writes exactly GroupCount×24 bytes. With GroupCount 3, that is 72 bytes, giving a
            // 74-byte body. GroupData must hold at least that many bytes, or ArgumentException is
            // thrown.
            writer.Write(GroupData, 0, GroupCount * 24);
        }
    }

    /// <summary> 查询对方在线状态 (ProtocolsType.ClientGetOpponentActiveStateRequest)。包体：
    /// <code>
    /// 4     TargetID
    /// 1     TargetUserIdentity 的长度 m
    /// m     TargetUserIdentity (ASCII)
    /// </code>
    /// </summary>
    public class ActiveStateRequest : Request
    {
        /// <summary>
        /// Here the caller chooses the type, and flags are always None.
        /// </summary>
        public ActiveStateRequest(Version version, UInt32 sequence, UInt16 type)
            : base(version, sequence, type, Flags.None)
        {
        }

        public UInt32 TargetID { get; set; }
        public byte[] TargetUserIdentity { get; set; }

        protected override void SerializeBody(BinaryWriter writer)
        {
            writer.Write(TargetID);
            WriteBytes(writer, TargetUserIdentity);
        }
    }
}
