/*
 * Tracks one player's vehicle choice as a pending (unsafe) index and state, plus a separately
 * validated index, where -1 means no vehicle. Set overwrites the pending pair and applies a
 * ValidationMethod to the validated index. Validate turns a Requested or RequestedForSwap pending
 * choice into Validated, or drops it back to Hovered, depending on VehicleIsExclusivelyTaken. That
 * check scans the game lobby's other members' validated indices. PickValidVehicle chooses a random
 * allowed vehicle, avoiding the validated picks of relevant lobby members.
 */
using System.Collections.Generic;

using Gameplay;

namespace Player
{
    public class VehicleSelectionDescription
    {
        /// <summary>
        /// Controls how Set treats the validated index. ForgetValidated resets it to -1,
        /// OverrideValidated copies the new pending index, KeepValidated leaves it unchanged, and
        /// SetValidated uses the explicit id passed in.
        /// </summary>
        public enum ValidationMethod
        {
            ForgetValidated,
            OverrideValidated,
            KeepValidated,
            SetValidated
        }

        public enum VehicleSelectionState
        {
            Hovered,
            Requested,
            RequestedForSwap,
            Validated
        }

        public VehicleSelectionDescription()
        {
            m_unsafeState = VehicleSelectionState.Hovered;
            // -1 marks "no vehicle" for both indices, and HasValidatedIndex and IsFullyValidated
            // test against it.
            m_unsafeIndex = -1;
            m_validatedIndex = -1;
        }

        public bool IsFullyValidated
        {
            get
            {
                // Both conditions must hold. For example, a validated index of 3 with the pending
                // state Requested gives false.
                return m_validatedIndex != -1 && m_unsafeState == VehicleSelectionState.Validated;
            }
        }

        public bool HasValidatedIndex
        {
            get
            {
                return m_validatedIndex != -1;
            }
        }

        public int ValidatedIndex
        {
            get
            {
                return m_validatedIndex;
            }
        }

        public int UnsafeIndex
        {
            get
            {
                return m_unsafeIndex;
            }
        }

        public VehicleSelectionState UnsafeState
        {
            get
            {
                return m_unsafeState;
            }
        }

        /// <summary>
        /// setValidatedId is read only for SetValidated. Its default of -1 means SetValidated
        /// without an id clears the validated index.
        /// </summary>
        public void Set(VehicleSelectionState state, int unsafeIndex, ValidationMethod validationMethod, int setValidatedId = -1)
        {
            m_unsafeIndex = unsafeIndex;
            m_unsafeState = state;

            switch (validationMethod)
            {
                case ValidationMethod.ForgetValidated:
                m_validatedIndex = -1;
                break;
                
                case ValidationMethod.KeepValidated:
                break;
                
                case ValidationMethod.OverrideValidated:
                m_validatedIndex = unsafeIndex;
                break;
                
                case ValidationMethod.SetValidated:
                m_validatedIndex = setValidatedId;
                break;
            }
        }

        public void Validate(Gameplay.TeamManager.TeamID teamId, bool forceTest)
        {
            // Requested and RequestedForSwap resolve the same way: if a relevant other member has
            // already validated the same index, the choice falls back to Hovered with the
            // validated index cleared; otherwise it becomes Validated with the validated index
            // equal to the pending index. Hovered always forgets validation, and Validated is left
            // unchanged.
            switch (m_unsafeState)
            {
                case VehicleSelectionState.Hovered:
                {
                    Set(VehicleSelectionState.Hovered, m_unsafeIndex, ValidationMethod.ForgetValidated);
                }
                break;

                case VehicleSelectionState.RequestedForSwap:
                {
                    bool byALocalPlayer = false;
                    // The byALocalPlayer result is not used by Validate.
                    if (VehicleIsExclusivelyTaken(this, m_unsafeIndex, teamId, out byALocalPlayer))
                    {
                        Set(VehicleSelectionState.Hovered, m_unsafeIndex, ValidationMethod.ForgetValidated);
                    }
                    else
                    {
                        Set(VehicleSelectionState.Validated, m_unsafeIndex, ValidationMethod.OverrideValidated);
                    }
                }
                break;
                
                case VehicleSelectionState.Requested:
                {
                    bool byALocalPlayer = false;
                    if (VehicleIsExclusivelyTaken(this, m_unsafeIndex, teamId, out byALocalPlayer))
                    {
                        Set(VehicleSelectionState.Hovered, m_unsafeIndex, ValidationMethod.ForgetValidated);
                    }
                    else
                    {
                        Set(VehicleSelectionState.Validated, m_unsafeIndex, ValidationMethod.OverrideValidated);
                    }
                }
                break;
                
                case VehicleSelectionState.Validated:
                break;
            }
        }

        /// <summary>
        /// Returns true only when vehicle exclusivity is in force and another member (a same-team
        /// one when teams are enabled) has this index as its validated index. Pending choices of
        /// other members are not considered.
        /// </summary>
        public static bool VehicleIsExclusivelyTaken(VehicleSelectionDescription selfSelection, int vehicleIndex, TeamManager.TeamID teamId, out bool byALocalPlayer)
        {
            byALocalPlayer = false;

            PersonaManager personaManager = PersonaManager.Instance();
            LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();

            GameLobbyGroup gameLobby = personaManager.GameLobby;
            int gameLobbyMembers = gameLobby.MemberCount;

            // Any non-zero mutator value switches exclusivity on.
            bool isVehicleExclusivitySetForLevel = levelLoadingContext.GetMutator(Gameplay.Mutator.MutatorType.ExclusiveVehicleSelection) != 0.0f;
            // Exclusivity applies only if there are enough vehicles for half the lobby, rounded
            // up. For example, 5 members gives Ceil(2.5) = 3, so at least 3 allowed vehicles are
            // needed; with 2, the method returns false.
            isVehicleExclusivitySetForLevel &= UnityEngine.Mathf.Ceil(gameLobbyMembers / 2.0f) <= levelLoadingContext.AllowedVehicles.Count;

            if (isVehicleExclusivitySetForLevel == true)
            {
                for (int j = 0; j < gameLobbyMembers; j++)
                {
                    Persona gameLobbyMember = gameLobby.GetMemberByArrayIndex(j);
                    DAOLobby gameLobbyMemberInfo = gameLobbyMember.GetDAO<DAOLobby>();
                    VehicleSelectionDescription vehicleSelection = gameLobbyMemberInfo.VehicleSelection;
                
                    // This reference comparison excludes the caller's own selection from the scan.
                    bool shouldCompareSelections = vehicleSelection != selfSelection;
                    shouldCompareSelections &= (levelLoadingContext.TeamsEnabled == false || teamId == gameLobbyMemberInfo.TeamChoice);
                
                    if (shouldCompareSelections == true)
                    {
                        if (vehicleIndex == gameLobbyMemberInfo.VehicleSelection.ValidatedIndex)
                        {
                            // The out flag is set only on a hit, and is true when the holder is a
                            // local human rather than an NPC or a remote player.
                            byALocalPlayer = gameLobbyMember.IsLocal && !gameLobbyMember.IsNPC;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// testSkirmishLimitation restricts the pool to vehicles with AvailableInSkirmishAuto.
        /// </summary>
        public void PickValidVehicle(VehicleSelectionState selectionMethod, Gameplay.TeamManager.TeamID teamId, bool testSkirmishLimitation)
        {
            PersonaManager personaManager = PersonaManager.Instance();
            LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();

            GameLobbyGroup gameLobby = personaManager.GameLobby;

            //The first step is to make a list of which vehicle we can pick from
            List<int> leftOverPickablesVehicles = new List<int>();
            for (int i = 0; i < levelLoadingContext.AllowedVehicles.Count; i++)
            {
                // Allowed entries with no vehicle properties are skipped. The pool stores
                // ComputeVehicleIndex values, not positions in AllowedVehicles.
                Gameplay.VehicleProperties currentVehicleProperty = Gameplay.VehicleLoaderModule.Instance().GetVehicleProperties(levelLoadingContext.AllowedVehicles[i]);
                if (currentVehicleProperty != null)
                {
                    int currentVehicleId = currentVehicleProperty.ComputeVehicleIndex();

                    bool testContent = true;
                    bool hasSkirmish = currentVehicleProperty.AvailableInSkirmishAuto;
                    if (testSkirmishLimitation == true && hasSkirmish != true)
                        testContent = false;

                    if (testContent == true)
                        leftOverPickablesVehicles.Add(currentVehicleId);
                }
            }

            // This copy of the unfiltered pool is kept for the fallback below.
            List<int> allPickableVehicles = new List<int>(leftOverPickablesVehicles);

            //Then we check the other lobby members choices to avoid double picks locally.
            int gameLobbyMembers = gameLobby.MemberCount;
            for (int j = 0; j < gameLobbyMembers; j++)
            {
                Persona gameLobbyMember = gameLobby.GetMemberByArrayIndex(j);
                DAOLobby gameLobbyMemberInfo = gameLobbyMember.GetDAO<DAOLobby>();
                VehicleSelectionDescription vehicleSelection = gameLobbyMemberInfo.VehicleSelection;

                // Uses the same member filter as VehicleIsExclusivelyTaken, but applies it whether
                // or not the exclusivity mutator is on.
                bool shouldRemoveValidatedVehicle = vehicleSelection != this;
                shouldRemoveValidatedVehicle &= (levelLoadingContext.TeamsEnabled == false || teamId == gameLobbyMemberInfo.TeamChoice);

                if (shouldRemoveValidatedVehicle == true)
                {
                    int otherPickValidatedVehicle = gameLobbyMemberInfo.VehicleSelection.ValidatedIndex;
                    // Members with no validated vehicle (-1) remove nothing.
                    if (otherPickValidatedVehicle != -1)
                    {
                        if (leftOverPickablesVehicles.Contains(otherPickValidatedVehicle) == true)
                            leftOverPickablesVehicles.Remove(otherPickValidatedVehicle);
                    }
                }
            }

            //Once we got our final pickable vehicles after removing each other lobby members validated vehicle, we pick one randomly.
            if (leftOverPickablesVehicles.Count == 0)
                leftOverPickablesVehicles = allPickableVehicles;
            int vehicleSelectedCount = leftOverPickablesVehicles.Count;
            // Random.Range with int bounds excludes the maximum. If every vehicle is taken, the
            // pick falls back to all pickable vehicles and may duplicate a teammate's.
            int randomlySelectedVehicleIndex = UnityEngine.Random.Range(0, vehicleSelectedCount);
            int randomlySelectedVehicleId = leftOverPickablesVehicles[randomlySelectedVehicleIndex];

            //Finally we request/validate it depending on the wanted behaviour.
            bool isRequested = selectionMethod != VehicleSelectionState.Validated;
            // A Validated pick also becomes the validated index through OverrideValidated. Any
            // other state clears it. For example, picking with Hovered leaves HasValidatedIndex
            // false.
            Set(selectionMethod, randomlySelectedVehicleId, isRequested == true ? ValidationMethod.ForgetValidated : ValidationMethod.OverrideValidated);
        }
        
        // Variables .............................................................................
        int            m_validatedIndex;
        /// <summary>
        /// The pending choice, which may differ from the validated index until Validate or Set
        /// reconciles them.
        /// </summary>
        int            m_unsafeIndex;
        VehicleSelectionState   m_unsafeState;
    }
}
