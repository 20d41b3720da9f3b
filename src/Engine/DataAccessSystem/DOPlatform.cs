/*
 * Loads the platform name, avatar and achievement progress into the property store, and pushes
 * achievement progress back, through Trigger hooks that subclasses override. Read raises
 * ReadStart, then fires the hooks; each On* callback stores its value and raises ReadFinish, so
 * finish events come from the callbacks, one per value delivered, or none if a subclass never
 * calls back. Write raises WriteFinish itself unless it passes achievements to
 * TriggerSetAchievements, which finishes through OnSetAchievements. The factory picks the NPC
 * variant for NPCs and guests and the Steam variant otherwise.
 */
using Engine.Achievements;
using Player;

using System;
using System.Collections.Generic;

using UnityEngine.UI;

using UI;
using UnityEngine;
using UnityEngine.Networking;

namespace Engine.DataAccessSystem
{
    [System.Serializable]
    public class DOPlatform : DataObject
    {

        protected const string c_PropertyName_PlatformName = "PlatformName";
        protected const string c_PropertyName_Avatar = "Avatar";
        protected const string c_PropertyName_AchievementProgresses = "PlatformAchievementProgresses";

        public DOPlatform(DataAccessManager owner) : base(owner)
        {
        }

        /// <summary>
        /// NPC takes precedence: a guest flagged as NPC still gets the NPC object, and every
        /// non-NPC guest gets one too.
        /// </summary>
        public static DOPlatform GetPlatformDataObject(DataAccessManager owner, bool isNPC, bool isGuest)
        {
            DOPlatform platformObject = null;

            if (isNPC == true)
            {
                platformObject = new DOPlatformNPC(owner);
            }
            else if (isGuest == true)
            {
                // guest is modelled as NPC
                platformObject = new DOPlatformNPC(owner);
            }
            else
            {
                platformObject = new DOPlatformSteam(owner);
            }

            return platformObject as DOPlatform;
        }

        public override void Initialise()
        {
            base.Initialise();
        }

        /// <summary>
        /// ReadFinish is not raised here; it comes from OnGetPlatformName, OnGetAvatar and
        /// OnGetAchievements when the hooks deliver their values.
        /// </summary>
        public override void Read()
        {
            // we set this value as we are our own platform container
            OnEventInternal(DataObject.DataObjectEvent.ReadStart, true);

            TriggerGetPlatformName();

            TriggerGetAvatar();

            // we retrieve our own achievements
            if (m_manager.GetAuthority() == true)
            {
                TriggerGetAchievements();
            }
        }

        public override void Write()
        {
            OnEventInternal(DataObject.DataObjectEvent.WriteStart, true);

            // Only the authoritative manager pushes achievements; other managers, or an authority
            // with no stored list, finish the write at once.
            if (m_manager.GetAuthority() == true)
            {
                // Uses the same key, the hash of the DAOAchievements full name, that
                // OnGetAchievements writes under, so a list fetched by Read is the list that Write
                // pushes back.
                int typeOf_DAOAchievements = HashUtils.HashString(typeof(DAOAchievements).FullName);
                List<AchievementProgress> achievements = ReadProperty(typeOf_DAOAchievements, c_PropertyName_AchievementProgresses) as List<AchievementProgress>;
                if (achievements != null)
                {
                    // push our request to set achievements
                    TriggerSetAchievements(achievements);
                }
                else
                {
                    OnEventInternal(DataObject.DataObjectEvent.WriteFinish, true);
                }
            }
            else
            {
                OnEventInternal(DataObject.DataObjectEvent.WriteFinish, true);
            }
        }

        /// <summary>
        /// With the base hook empty, no Delete event is raised unless a subclass calls
        /// OnResetAchievements.
        /// </summary>
        public override void Delete()
        {
            // Remove our achievements
            TriggerResetAchievements();
        }

        public override bool ComputeSyncStatus()
        {
            return true;
        }


        protected virtual void TriggerGetPlatformName() { }

        protected virtual void TriggerGetAvatar() {}

        protected virtual void TriggerGetAchievements() {}

        protected virtual void TriggerResetAchievements() {}

        /// <summary>
        /// The default completes at once, so a write on a platform with no achievement backend
        /// still raises WriteFinish.
        /// </summary>
        protected virtual void TriggerSetAchievements(List<AchievementProgress> achievementProgresses) { OnSetAchievements(); }

        protected void OnGetPlatformName(string name)
        {
            int typeOf_DAOLobby = HashUtils.HashString(typeof(DAOLobby).FullName);
            WriteProperty(typeOf_DAOLobby, c_PropertyName_PlatformName, name);

            OnEventInternal(DataObject.DataObjectEvent.ReadFinish, true);
        }

 

        /// <summary>
        /// The avatar is stored as a Texture under the DAOLobby key, the same key the platform name
        /// uses.
        /// </summary>
        protected void OnGetAvatar(Texture avatarSprite)
        {
            
            int typeOf_DAOLobby = HashUtils.HashString(typeof(DAOLobby).FullName);
            WriteProperty(typeOf_DAOLobby, c_PropertyName_Avatar, avatarSprite);
         
            OnEventInternal(DataObject.DataObjectEvent.ReadFinish, true);
        }

        protected void OnGetAchievements(List<AchievementProgress> achievementProgresses)
        {
            int typeOf_DAOAchievements = HashUtils.HashString(typeof(DAOAchievements).FullName);
            WriteProperty(typeOf_DAOAchievements, c_PropertyName_AchievementProgresses, achievementProgresses);

            OnEventInternal(DataObject.DataObjectEvent.ReadFinish, true);
        }

        protected void OnSetAchievements()
        {
            OnEventInternal(DataObject.DataObjectEvent.WriteFinish, true);
        }

        protected void OnResetAchievements()
        {
            OnEventInternal(DataObject.DataObjectEvent.Delete, true);
        }
    }
}
