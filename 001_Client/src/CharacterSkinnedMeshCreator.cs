/*
 * Queues requests to load a skin prefab from Resources and rebind its skinned mesh onto a
 * character's existing bone hierarchy. RequestCreate returns an operation handle. RequestReplace
 * changes that handle's skin, and Cancel or Destroy drops it by nulling its target. Update must be
 * called repeatedly: it works only on the head of OperationQueue, and an async load spans several
 * calls, with the static fields holding that one operation's progress. Once the prefab is loaded,
 * ProcessMeshData matches the skin's bones by name against the character's "Bip01" hierarchy, and
 * CreateRendererObject puts those bones, the mesh and the texture on the target's
 * SkinnedMeshRenderer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Client
{
	internal static class CharacterSkinnedMeshCreator
	{
		internal interface ISkinnedMeshCreateOperation
		{ void Cancel(); }
		/// <summary>
		/// A null targetTransform marks the handle as cancelled; Update drops such an operation
		/// when it reaches the head of the queue.
		/// </summary>
		private sealed class SkinnedMeshCreateOperation : ISkinnedMeshCreateOperation
		{
			internal string skinName;
			internal bool forceSync;
			internal Transform targetTransform;
			internal bool setActiveOnComplete;

			public void Cancel()
			{ targetTransform = null; }
		}

		/// <summary>
		/// One distinct bone of the loaded skin, paired with the character's own transform of the
		/// same name; the hash allows a cheap int comparison before the string comparison.
		/// </summary>
		private struct InitBone
		{
			internal string name;
			internal int nameHash;
			internal Transform characterBone;
		}


		/// <summary>
		/// Capacity of the preallocated bone buffers, which every operation reuses.
		/// </summary>
		private const int BoneCount = 150;

		/// <summary>
		/// Pending operations in request order; only index 0 is worked on, and it stays in the list
		/// until it completes, fails or is found cancelled.
		/// </summary>
		private static readonly List<SkinnedMeshCreateOperation> OperationQueue = new List<SkinnedMeshCreateOperation>();
		private static ResourceRequest resourceRequest = null;

		/// <summary>
		/// Depth-first list of the current target's bones, filled by AddBonesRecursively; only the
		/// first initBoneCount entries belong to the current operation.
		/// </summary>
		private static readonly Transform[] CharacterBones = new Transform[BoneCount];
		private static readonly int[] BoneIndexes = new int[BoneCount];
		/// <summary>
		/// Distinct skin bones in order of first use; its order becomes the renderer's bones array.
		/// </summary>
		private static readonly List<InitBone> AddedBones = new List<InitBone>(BoneCount);

		private static Mesh skinMesh;
		private static Texture skinTexture;

		/// <summary>
		/// Set when the head operation starts loading, and cleared when it completes, fails or is
		/// reset.
		/// </summary>
		private static bool createInProgress;
		private static int initBoneCount;

		/// <summary>
		/// An unchanged skin name does nothing. A handle still in the queue keeps its place. A
		/// handle no longer queued, for example one already completed, is appended again so it is
		/// rebuilt with the new skin.
		/// </summary>
		internal static void RequestReplace(ISkinnedMeshCreateOperation iOperation, string skinName, bool setActiveOnComplete = true)
		{
			SkinnedMeshCreateOperation operation = (SkinnedMeshCreateOperation)iOperation;
			if (operation.skinName == skinName) return;
			operation.skinName = skinName;
			operation.setActiveOnComplete = setActiveOnComplete;

			for (int i = 0; i < OperationQueue.Count; i++)
			{
				if (OperationQueue[i] == iOperation)
				{
					// The head is mid-load with the old skin, so clearing progress makes the next
					// Update start a fresh load with the new name.
					if (i == 0 && createInProgress) ResetCurrentOperationProgress();
					return;
				}
			}
			OperationQueue.Add(operation);
		}

		/// <summary>
		/// The new operation is always appended; with forceSyncOperation the prefab is loaded with
		/// Resources.Load and applied within a single Update call instead of via LoadAsync.
		/// </summary>
		internal static ISkinnedMeshCreateOperation RequestCreate(Transform targetTransform, string skinName, bool setActiveOnComplete = true, bool forceSyncOperation = false)
		{
			SkinnedMeshCreateOperation operation = new SkinnedMeshCreateOperation
			{
				skinName = skinName,
				targetTransform = targetTransform,
				setActiveOnComplete = setActiveOnComplete,
				forceSync = forceSyncOperation
			};
			OperationQueue.Add(operation);
			return operation;
		}

		internal static void Destroy(ISkinnedMeshCreateOperation iOperation)
		{
			SkinnedMeshCreateOperation operation = (SkinnedMeshCreateOperation)iOperation;
			operation.targetTransform = null;
		}

		private static void ResetCurrentOperationProgress()
		{
			createInProgress = false;
			resourceRequest = null;
		}

		/// <summary>
		/// The loop first discards cancelled heads. Then it either starts the head's load, or polls
		/// and finishes a load already in progress.
		/// </summary>
		internal static void Update()
		{
			while (true)
			{
				if (OperationQueue.Count == 0) return;
				SkinnedMeshCreateOperation operation = OperationQueue[0];
				if (operation.targetTransform != null) break;
				// A half-finished load belongs to the removed operation, so the next head must
				// start from scratch.
				if (createInProgress) ResetCurrentOperationProgress();
				OperationQueue.RemoveAt(0);
			}

			GameObject skinGameObject = null;
			if (!createInProgress)
			{
				createInProgress = true;
				// Clears bone state left by the previous operation before the new target's
				// hierarchy is gathered.
				AddedBones.Clear();
				initBoneCount = 0;

				if (OperationQueue[0].forceSync)
				{
					skinGameObject = Resources.Load<GameObject>("Prefabs/Skins/" + OperationQueue[0].skinName);
					AddBonesRecursively(OperationQueue[0].targetTransform.Find("Bip01"), ref initBoneCount);
				}
				else
				{
					resourceRequest = Resources.LoadAsync<GameObject>("Prefabs/Skins/" + OperationQueue[0].skinName);
					AddBonesRecursively(OperationQueue[0].targetTransform.Find("Bip01"), ref initBoneCount);

					// Later calls arrive with createInProgress true, skip the setup and poll
					// resourceRequest until it is done.
					return;
				}
			}
			if (!OperationQueue[0].forceSync)
			{
				if (!resourceRequest.isDone) return;
				skinGameObject = (GameObject)resourceRequest.asset;
			}
			
			// Unity's bool conversion treats a missing object as false; the failed operation is
			// removed, and the next Update moves on to the following one.
			if (!skinGameObject)
			{
				Debug.LogWarning("Skin gameObject doesn't found; " + OperationQueue[0].skinName);
				OperationQueue.RemoveAt(0);
				ResetCurrentOperationProgress();
				return;
			}

			ProcessMeshData(skinGameObject.transform.GetComponentInChildren<SkinnedMeshRenderer>());
			CreateRendererObject(OperationQueue[0]);
			
			OperationQueue.RemoveAt(0);
			ResetCurrentOperationProgress();
		}

		/// <summary>
		/// Depth-first, with each parent before its children; index ends at the count written.
		/// Example: Bip01 with two leaf children fills slots 0, 1, 2 and leaves index at 3.
		/// </summary>
		private static void AddBonesRecursively(in Transform boneTransform, ref int index)
		{
			CharacterBones[index++] = boneTransform;
			int count = boneTransform.childCount;
			for (int i = 0; i < count; i++) AddBonesRecursively(boneTransform.GetChild(i), ref index);
		}

		/// <summary>
		/// For each skin bone in order, this reuses an already added bone of the same name, or else
		/// finds the character transform with that name and appends it. Example: skin bones Spine,
		/// Head, Spine give AddedBones Spine, Head.
		/// </summary>
		private static void ProcessMeshData(SkinnedMeshRenderer skinnedMeshRenderer)
		{
			skinMesh = skinnedMeshRenderer.sharedMesh;
			skinTexture = skinnedMeshRenderer.sharedMaterial.mainTexture;

			Transform[] initBones = skinnedMeshRenderer.bones;
			for (int i = 0; i < initBones.Length; i++)
			{
				string iBoneName = initBones[i].name;
				int iNameHash = iBoneName.GetHashCode();

				bool isBoneAdded = false;
				int length = AddedBones.Count;
				for (int addedBoneIndex = 0; addedBoneIndex < length; addedBoneIndex++)
				{
					InitBone addedBone = AddedBones[addedBoneIndex];
					if (addedBone.nameHash == iNameHash && addedBone.name == iBoneName)
					{
						//Добавленный ранее бон является подходящим -> сохраняем значение индекса и уходим
						BoneIndexes[i] = addedBoneIndex;
						isBoneAdded = true;
						break;
					}
				}
				if (isBoneAdded) continue;

				for (int sampleIndex = 0; sampleIndex < initBoneCount; sampleIndex++)
				{
					Transform sampleBone = CharacterBones[sampleIndex];
					if (sampleBone.name == iBoneName)
					{
						AddedBones.Add(new InitBone { name = iBoneName, nameHash = iNameHash, characterBone = sampleBone });
						break;
					}
				}
				BoneIndexes[i] = AddedBones.Count - 1;
			}
		}
		
		/// <summary>
		/// Only the first SkinnedMeshRenderer under the target is changed, and it is enabled only
		/// when requested, never disabled here.
		/// </summary>
		private static void CreateRendererObject(SkinnedMeshCreateOperation operation)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = operation.targetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
			skinnedMeshRenderer.bones = AddedBones.Select(ab => ab.characterBone).ToArray();
			skinnedMeshRenderer.sharedMesh = skinMesh;
			// Accessing material gives the renderer its own material instance, so the texture
			// change does not reach other renderers that share the material.
			skinnedMeshRenderer.material.mainTexture = skinTexture;
			if (operation.setActiveOnComplete) skinnedMeshRenderer.enabled = true;
		}
	}
}
