/*
 * Moves an object onto a target transform through its PositionJointOperation, which
 * RequireComponent makes Unity add alongside it.
 */
using System;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    [RequireComponent(typeof(PositionJointOperation))]
    public class PositionJoinable : MonoBehaviour
    {
        [SerializeField] private PositionJointOperation jointOperation;

        public Transform JointTarget => jointOperation.JointTarget;
        public bool IsJointActive => jointOperation.IsActive;
        
        public void SetPlace(Transform place, Action continueWith = null)
        {
            jointOperation.JointTarget = place;
            // continueWith is handed on to ApplyJoint.
            jointOperation.ApplyJoint(continueWith);
        }
    }
}
