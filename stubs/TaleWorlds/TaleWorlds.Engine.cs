// Plain stand-in for the game engine that loads the add-on (TaleWorlds.Engine): not the engine itself.
// Nothing is drawn: components only keep what they are given and where they are attached.
using System.Collections.Generic;
using TaleWorlds.DotNet;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    public class Scene : NativeObject
    {
        public float TimeOfDay { get; set; }
    }

    public class GameEntity : NativeObject
    {
    }

    public abstract class GameEntityComponent : NativeObject
    {
    }

    public class Light : GameEntityComponent
    {
        public float Radius { get; private set; }
        public float Intensity { get; set; }
        public Vec3 LightColor { get; set; }

        public static Light CreatePointLight(float lightRadius)
        {
            return new Light { Radius = lightRadius };
        }

        /// <summary>
        /// Flicker is only drawn, and nothing is drawn here.
        /// </summary>
        public void SetLightFlicker(float magnitude, float interval)
        {
        }
    }

    public class ParticleSystem : GameEntityComponent
    {
        public string Name { get; private set; }

        public static ParticleSystem CreateParticleSystemAttachedToEntity(string systemName, GameEntity parentEntity, ref MatrixFrame boneLocalFrame)
        {
            return new ParticleSystem { Name = systemName };
        }
    }

    /// <summary>
    /// Keeps which component is attached to which bone.
    /// </summary>
    public class Skeleton : NativeObject
    {
        public readonly List<(int Bone, GameEntityComponent Component)> Components = new List<(int Bone, GameEntityComponent Component)>();

        public void AddComponentToBone(int boneIndex, GameEntityComponent component)
        {
            Components.Add((boneIndex, component));
        }

        public void RemoveComponent(GameEntityComponent component)
        {
            Components.RemoveAll(c => c.Component == component);
        }
    }
}
