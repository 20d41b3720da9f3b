/*
 * Laser weapon definition that adds a block of laser gameplay data to the shared settings and ties
 * them to the laser runtime component.
 */
using UnityEngine;
using System;

namespace GameDesign
{
   public class GDProjectileSystemLaser : GDProjectileSystem
   {
      /// <summary>
      /// Created in the initializer so LaserProperties is not null on a new instance.
      /// </summary>
      [Tooltip("Gameplay properties of the laser")]
      [SerializeField] private GDLaserGameplayData m_laserProperties = new GDLaserGameplayData();


      // Constructor ------------------------------------------------------------
      public GDProjectileSystemLaser()
      {
      }


      // Public properties ----------------------------------------------------------------
      public override System.Type ComponentType
      {
         get { return typeof(GDProjectileSystemLaserComponent); }
      } // ComponentType

      public GDLaserGameplayData LaserProperties
      {
         get { return m_laserProperties; }
      } // LaserProperties
   } // GDProjectileSystemLaser
} // GameDesign
