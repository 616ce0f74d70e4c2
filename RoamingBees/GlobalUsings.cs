// RoamingBees flies its bees with NorneRex's classes (the roamingbees mod depends on nornerex).
// Aliases rather than namespace imports, so that RoamingBees' own InternalBeeParticle and Config keep their names.
global using BeePathGeneration = NorneRex.Particles.BeePathGeneration;
global using BeePlannedPathPoint = NorneRex.Particles.BeePlannedPathPoint;
global using BeePlannedPathPointContract = NorneRex.Particles.BeePlannedPathPointContract;
global using BeeSpawnPacket = NorneRex.Particles.BeeSpawnPacket;
global using BeeSpawnPacketDistributor = NorneRex.Particles.BeeSpawnPacketDistributor;
global using BeeVisualParticleRenderer = NorneRex.Particles.BeeVisualParticleRenderer;
global using StructVec3i = NorneRex.Registry.StructVec3i;
global using static NorneRex.Utilities.PlantRecognitionUtilities;
global using IBeeParticle = NorneRex.Particles.IBeeParticle;
global using IBeeSpawnPacketReceiver = NorneRex.Particles.IBeeSpawnPacketReceiver;
