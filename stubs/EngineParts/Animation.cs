// Stand-in for the game engine's Animator: parameters, layers, timed states played on a layer, IK and look-at values, OnAnimatorIK each frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
/// <summary>
/// Only the two hands, numbered 0 and 1; Unity's AvatarIKGoal also has LeftFoot and RightFoot and
/// numbers LeftHand 2 and RightHand 3.
/// </summary>
public enum AvatarIKGoal { LeftHand, RightHand }

public struct AnimatorStateInfo {
    public int shortNameHash { get; internal set; }
}

public class Animator : Behaviour {
    [SerializeField] string[] m_Layers = { "Base Layer" };
    [SerializeField] string[] m_StateNames = new string[0];
    [SerializeField] float[] m_StateLengths = new float[0];
    readonly Dictionary<int, float> floats = new Dictionary<int, float>();
    readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
    readonly Dictionary<int, (int hash, float start, float length)> playing = new Dictionary<int, (int, float, float)>();
    readonly Vector3[] ikPos = new Vector3[2];
    readonly Quaternion[] ikRot = new Quaternion[2];
    readonly float[] ikPosWeight = new float[2], ikRotWeight = new float[2];
    Vector3 lookAtPosition;
    float lookAtWeight, lookAtBodyWeight, lookAtHeadWeight, lookAtEyesWeight, lookAtClampWeight;

    // CRC-32 of the UTF-8 name, as the engine does.
    public static int StringToHash(string name) {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in Encoding.UTF8.GetBytes(name)) {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
        }
        return (int)~crc;
    }

    /// <summary>
    /// Any name or ID is taken as a parameter here, while Unity warns that a parameter the
    /// controller lacks does not exist.
    /// </summary>
    public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
    public void SetBool(int id, bool value) => bools[id] = value;
    public bool GetBool(string name) => GetBool(StringToHash(name));
    public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
    public void SetFloat(int id, float value) => floats[id] = value;

    // Stand-in's own: the controller's layers are the ones asked for ("Base Layer" is 0; a new name is added as the next layer).
    public int GetLayerIndex(string layerName) {
        int i = Array.IndexOf(m_Layers, layerName);
        if (i >= 0) return i;
        m_Layers = new List<string>(m_Layers) { layerName }.ToArray();
        return m_Layers.Length - 1;
    }

    // Stand-in's own: how long a state plays (1 s unless set).
    public void SetStateLength(string stateName, float seconds) {
        int i = Array.IndexOf(m_StateNames, stateName);
        if (i < 0) {
            i = m_StateNames.Length;
            m_StateNames = new List<string>(m_StateNames) { stateName }.ToArray();
            m_StateLengths = new List<float>(m_StateLengths) { 0 }.ToArray();
        } else m_StateLengths = (float[])m_StateLengths.Clone();
        m_StateLengths[i] = seconds;
    }
    float LengthOf(int hash) {
        for (int i = 0; i < m_StateNames.Length; i++) if (StringToHash(m_StateNames[i]) == hash) return m_StateLengths[i];
        return 1;
    }

    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
    public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
        if (layer < 0) layer = 0;
        float len = LengthOf(stateNameHash), start = Time.time;
        if (float.IsNegativeInfinity(normalizedTime)) { if (GetCurrentAnimatorStateInfo(layer).shortNameHash == stateNameHash) return; }
        else start -= normalizedTime * len;
        playing[layer] = (stateNameHash, start, len);
    }
    // The state played on the layer until its length runs out; then no state (hash 0).
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
        // Unity instead goes on reporting a state that has no transition out after its length has
        // passed.
        if (!playing.TryGetValue(layerIndex, out var p) || Time.time - p.start >= p.length) return default;
        return new AnimatorStateInfo { shortNameHash = p.hash };
    }

    /// <summary>
    /// IK goals and look-at values are only stored here and nothing poses any bones, unlike Unity,
    /// which applies them in the IK pass.
    /// </summary>
    public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPos[(int)goal] = goalPosition;
    public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPos[(int)goal];
    public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPosWeight[(int)goal] = Mathf.Clamp01(value);
    public float GetIKPositionWeight(AvatarIKGoal goal) => ikPosWeight[(int)goal];
    public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRot[(int)goal] = goalRotation;
    public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotWeight[(int)goal] = Mathf.Clamp01(value);
    public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
    public void SetLookAtWeight(float weight, float bodyWeight = 0, float headWeight = 1, float eyesWeight = 0, float clampWeight = 0.5f) {
        lookAtWeight = weight; lookAtBodyWeight = bodyWeight; lookAtHeadWeight = headWeight; lookAtEyesWeight = eyesWeight; lookAtClampWeight = clampWeight;
    }

    // Each frame (from Physics.Step): OnAnimatorIK(0) to the behaviours of every live animator's object.
    internal static void StepAll() {
        foreach (var a in FindObjectsOfType<Animator>())
            if (a != null && a.enabled && a.gameObject.activeInHierarchy) Host.SendMessageToObject(a.gameObject, "OnAnimatorIK", 0);
    }
}
}
