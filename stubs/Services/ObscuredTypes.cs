// Stand-in for the anti-cheat value types (CodeStage.AntiCheat.ObscuredTypes): the value kept XOR-ed under a random key per instance.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        readonly int key, hidden;
        /// <summary>
        /// Unlike the real type, no fake copy is kept for cheat detection and only conversions and
        /// -- are defined, so other arithmetic goes through int.
        /// </summary>
        ObscuredInt(int value) { key = Random.Shared.Next(1, int.MaxValue); hidden = value ^ key; }
        int Value => hidden ^ key;

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.Value;
        public static ObscuredInt operator --(ObscuredInt value) => value.Value - 1;
        public bool Equals(ObscuredInt other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ObscuredInt o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        readonly int key, hidden;
        ObscuredFloat(float value) { key = Random.Shared.Next(1, int.MaxValue); hidden = BitConverter.SingleToInt32Bits(value) ^ key; }
        float Value => BitConverter.Int32BitsToSingle(hidden ^ key);

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
        public static implicit operator float(ObscuredFloat value) => value.Value;
        public bool Equals(ObscuredFloat other) => Value.Equals(other.Value);
        public override bool Equals(object obj) => obj is ObscuredFloat o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }
}
