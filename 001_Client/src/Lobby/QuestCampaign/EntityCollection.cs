/*
 * Stores entities in one dictionary per EntityType value, keyed by Id, and bumps Version on every
 * addition so callers can detect changes. Id lookups scan the type dictionaries in order and
 * return the first match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Client.Lobby.QuestCampaign
{
	public class EntityCollection<T> : IEnumerable where T : Entity
	{

		public int Version { get; private set; }

		protected Dictionary<string, T>[] entities;

		public EntityCollection()
		{
			var types = Enum.GetValues(typeof(EntityType));
			// The array index is the enum's integer value, so EntityType values must run from 0
			// without gaps.
			entities = new Dictionary<string, T>[types.Length];
			for (int i = 0; i < types.Length; i++) {
				entities[i] = new Dictionary<string, T>();
			}
		}

		public float Count{
			get{ 
				int result = 0;
				for (int i = 0; i < entities.Length; i++) {
					result += entities [i].Count;
				}
				return result;
			}
		}

		public EntityCollection(T[] entities) : this()
		{
			if (entities == null)
				return;

			for (int i = 0; i < entities.Length; i++) {
				AddEntity(entities[i]);
			}

			// After bulk construction, Version equals the entity count plus one.
			Version++;
		}

		public void AddEntity(T entity)
		{
			int index = (int)entity.Type;

			if (entities [index].ContainsKey (entity.Id)) {
				Debug.LogWarning ("Replace entity");
			}

			// A duplicate id within the same type overwrites the stored entity after the warning.
			entities [index] [entity.Id] = entity;

			Version++;
		}

		public T GetEntity(string id){
			if (id == null)
				return default(T);
			for (int i = 0; i < entities.Length; i++) {
				T result;
				if (entities [i].TryGetValue (id, out result))
					return result;
			}

			return default(T);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			// Enumeration yields the per-type dictionaries, not individual entities.
			return entities.GetEnumerator ();
		}

		public T[] GetEntities(EntityType type)
		{
			return entities [(int)type].Values.ToArray ();
		}
	}
}
