/*
 * Defines the audio info config assets that AudioFactory indexes, first by GroupPartition and then
 * by id. Each of the three concrete kinds holds one reference type (single clip, LODed set or
 * random pool) and exposes it through the abstract Reference property.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Infrastructure.Audio
{
    [Config("Configs/Audio/AudioInfo", multiple: true, onlyLocator: true)]
    public abstract class AudioInfoConfig : ScriptableObject
    {
        public AudioPartition GroupPartition;
        /// <summary>
        /// Must be unique within its GroupPartition, because AudioFactory adds entries with
        /// Dictionary.Add.
        /// </summary>
        public int id;
        public abstract AudioReference Reference { get; }
    }
    
    [CreateAssetMenu(fileName = "AudioInfoSingle", menuName = "Configs/Audio/AudioInfoSingle")]
    public class AudioInfoSingleConfig : AudioInfoConfig
    {
        public AudioReferenceSingle reference;
        public override AudioReference Reference => reference;
    }
    
    [CreateAssetMenu(fileName = "AudioInfoLODed", menuName = "Configs/Audio/AudioInfoLODed")]
    public class AudioInfoLODedConfig : AudioInfoConfig
    {
        public AudioReferenceLODed reference;
        public override AudioReference Reference => reference;
    }
    
    [CreateAssetMenu(fileName = "AudioInfoRandom", menuName = "Configs/Audio/AudioInfoRandom")]
    public class AudioInfoRandomConfig : AudioInfoConfig
    {
        public AudioReferenceRandom reference;
        public override AudioReference Reference => reference;
    }
}
