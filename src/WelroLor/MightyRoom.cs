/*
 * Builds and runs one room of a tile-based level from a RoomInfo layout and a PresetInfo tileset.
 * Reset destroys earlier children, then creates entrance and exit anchors, environment objects,
 * collision boxes, optional door blockers, bounds and a scaled ground base, and finally
 * static-batches the hierarchy. Tile coordinates become room positions by scaling the tile index
 * and in-tile offset by the preset's tile size, and that conversion places the anchors,
 * environments and collision boxes. A spawner count tracks live spawners; when RemoveSpawner
 * brings it to zero, the room may complete the level and reopen the doors closed by
 * StartClosingDoors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rendavio;
using Mighty.Tools.Utils;

namespace WelroLor
{
	public class MightyRoom : MonoBehaviour
	{		
		/// <summary>
		/// Layout currently built; Clear sets it to null, so Pivot throws until the next Reset.
		/// </summary>
		private RoomInfo 		m_roomInfo			= null;	
		private PresetInfo 		m_presetInfo		= null;
		private GameObject 		m_groundBase   		= null;
		private GameObject 		m_entrance 			= null;
		private GameObject 		m_exit 				= null;
		private MightyRoomEntrance m_entranceComponent = null;
		private MightyRoomExit 	m_exitComponent 	= null;
		/// <summary>
		/// Both blockers are assigned only when m_closeDoors is true; the door methods check that
		/// flag before touching them.
		/// </summary>
		private RoomAccessBlocker m_entranceBlocker = null;
		private RoomAccessBlocker m_exitBlocker = null;
		/// <summary>
		/// Set only by the three-argument Reset; the two-argument overload keeps whatever value was
		/// there before.
		/// </summary>
		private bool			m_closeDoors		= false;
		
		private List<GameObject> m_environments     = new List<GameObject>();
		private List<GameObject> m_roomAccessBlockers = new List<GameObject>();
		/// <summary>
		/// Holds each collision box and also their shared "CollisionBoxes" parent, so Clear
		/// destroys the container too.
		/// </summary>
		private List<GameObject> m_collisionBoxes	= new List<GameObject>();
		
		private IntVector2 m_size = default(IntVector2);
		/// <summary>
		/// Room-local box centred on Pivot times tile size, with a fixed height of 3.
		/// </summary>
		private Bounds m_bounds = default(Bounds);
		/// <summary>
		/// Entrance anchor position moved one tile along x or z, depending on which side of the
		/// room the entrance lies.
		/// </summary>
		private Vector3 m_entranceConnexionPoint = default(Vector3);
		private int m_roomIndex = 0;
		/// <summary>
		/// Clear puts this back to zero; RemoveSpawner triggers RoomCleared when it is no longer
		/// positive.
		/// </summary>
		private int m_nbSpawners = 0;
		private bool m_isDungeonLastRoom = false;

		public int RoomIndex { get { return m_roomIndex; } }
		public Vector3 Pivot { get { return m_roomInfo.Pivot; } }
		public IntVector2 Size { get { return m_size; } }
		public Bounds LocalBounds { get { return m_bounds; } }
		public Vector3 EntranceConnexionPoint { get { return m_entranceConnexionPoint; } }
		public bool CloseDoors { get { return m_closeDoors; } }

		public List<GameObject> Environments 	{ get { return m_environments; } }
		
		public MightyRoomEntrance RoomEntrance 	{ get { return m_entranceComponent; } }
		public MightyRoomExit RoomExit 	{ get { return m_exitComponent; } }
		public RoomInfo RoomInfo 		{ get { return m_roomInfo; } }
		public PresetInfo Preset 		{ get { return m_presetInfo; } }
		public GameObject GroundBase 	{ get { return m_groundBase; } }
		public bool IsDungeonLastRoom 	{ get { return m_isDungeonLastRoom; } }
		
		/// <summary>
		/// Outlines m_bounds at height 0 in room-local space; "up" and "down" are simply min and
		/// max z.
		/// </summary>
		void OnDrawGizmos()
		{
			float left		= m_bounds.min.x;
			float right		= m_bounds.max.x;
			float up		= m_bounds.min.z;
			float down		= m_bounds.max.z;
			float height	= 0f;
			
			Gizmos.color = Color.cyan;
			Gizmos.matrix = transform.localToWorldMatrix;
			
			Gizmos.DrawLine( new Vector3( left, height, up ), new Vector3( right, height, up ) );
            Gizmos.DrawLine( new Vector3( left, height, down ), new Vector3( right, height, down ) );
            Gizmos.DrawLine( new Vector3( right, height, up ), new Vector3( right, height, down ) );
            Gizmos.DrawLine( new Vector3( left, height, up ), new Vector3( left, height, down ) );
		}
		/// <summary>
		/// Same outline drawn in red while the room is selected.
		/// </summary>
		void OnDrawGizmosSelected()
		{
			float left		= m_bounds.min.x;
			float right		= m_bounds.max.x;
			float up		= m_bounds.min.z;
			float down		= m_bounds.max.z;
			float height	= 0f;
			
			Gizmos.color = Color.red;
			Gizmos.matrix = transform.localToWorldMatrix;
			
			Gizmos.DrawLine( new Vector3( left, height, up ), new Vector3( right, height, up ) );
            Gizmos.DrawLine( new Vector3( left, height, down ), new Vector3( right, height, down ) );
            Gizmos.DrawLine( new Vector3( right, height, up ), new Vector3( right, height, down ) );
            Gizmos.DrawLine( new Vector3( left, height, up ), new Vector3( left, height, down ) );
		}	
		/// <summary>
		/// Unity editor message; destroys any generated children and drops the layout.
		/// </summary>
		void Reset()
		{
			Clear();
		}
		
		public bool HasSpawner()
		{
			return (m_nbSpawners > 0);
		}
		
		public void AddSpawner()
		{
			++m_nbSpawners;
		}
		
		public void SetLastDungeonRoom()
		{
			m_isDungeonLastRoom = true;
		}
		
		/// <summary>
		/// Example: after two AddSpawner calls, the second RemoveSpawner leaves 0 and clears the
		/// room with the object passed in.
		/// </summary>
		public void RemoveSpawner( ITrackedObject lastTrackedObject )
		{
			--m_nbSpawners;
			
			if( !HasSpawner() )
			{
				RoomCleared( lastTrackedObject );
			}
		}
		/// <summary>
		/// The last room passes the final tracked object to LevelComplete; doors reopen only when
		/// this room was set to close them.
		/// </summary>
		private void RoomCleared( ITrackedObject lastTrackedObject )
		{
			if( m_isDungeonLastRoom )
			{			
				MightyBaseGame.Instance.LevelComplete( lastTrackedObject );
			}
			if( m_closeDoors )
			{
				OpenDoors();
			}
		}
		/// <summary>
		/// Needs both blockers, which exist only when m_closeDoors is true; RoomCleared checks that
		/// first.
		/// </summary>
		private void OpenDoors()
		{
			m_entranceBlocker.OpenDoor();
			m_exitBlocker.OpenDoor();
			
			GameAudio gameAudio = MightyBaseGame.Instance.GameAudio;
			gameAudio.PlayRoomBlockerOpen( m_entranceBlocker.transform );
			gameAudio.PlayRoomBlockerOpen( m_exitBlocker.transform );
		}
		
		/// <summary>
		/// Does nothing for rooms that don't close their doors; otherwise starts both blockers
		/// closing and plays a sound at each.
		/// </summary>
		public void StartClosingDoors()
		{
			if( m_closeDoors )
			{
				m_entranceBlocker.CloseDoor();
				m_exitBlocker.CloseDoor();
				
				GameAudio gameAudio = MightyBaseGame.Instance.GameAudio;
				gameAudio.PlayRoomBlockerClose( m_entranceBlocker.transform );
				gameAudio.PlayRoomBlockerClose( m_exitBlocker.transform );
			}
		}

		public bool AreDoorsClosed()
		{
			// True once either blocker reports closed, while AreDoorsFullyClosed needs both fully
			// closed; the flag test short-circuits before the blockers are used.
			return m_closeDoors &&
					( m_entranceBlocker.IsClosed()
					|| m_exitBlocker.IsClosed() );
		}
		
		public bool AreDoorsFullyClosed()
		{
			return m_closeDoors &&
					( m_entranceBlocker.IsFullyClosed()
					&& m_exitBlocker.IsFullyClosed() );
		}

	    public void Reset( RoomInFloorInfo roomInfo, PresetInfo presetInfo, int index )
		{
			// Index and door flag are stored before the inner Reset so ResetRoomAccessBlockers
			// sees the flag.
			m_roomIndex = index;
			m_closeDoors = roomInfo.CloseDoors;
			Reset( roomInfo.Room, presetInfo );
		}
		
		public void Reset( RoomInfo roomInfo, PresetInfo presetInfo )
		{
			if ( roomInfo == null )
			{
				throw new ArgumentNullException( "MightyRoom.Reset() - roomInfo" );
			}
			if ( presetInfo == null )
			{
				throw new ArgumentNullException( "MightyRoom.Reset() - presetInfo" );
			}

			// Clear must run first: it destroys the previous anchors and children and nulls
			// m_presetInfo, which is assigned again below.
			Clear();
			
			// New anchors replace the ones Clear destroyed; the exit anchor is created even when
			// the layout has no exit.
			m_entrance = new GameObject("Entrance");
			m_exit = new GameObject("Exit");
			
			// Clear leaves these fields alone, so they are reset here; the blockers are reassigned
			// only when doors close.
			m_groundBase = null;
			m_entranceBlocker = null;
			m_exitBlocker = null;
		
			m_presetInfo = presetInfo;

			m_environments.Clear();
			m_roomAccessBlockers.Clear();
			m_collisionBoxes.Clear();
			m_size = roomInfo.Size;

			// Order matters: m_roomInfo must be set before environments are placed, the entrance
			// and exit anchors must be positioned before door blockers copy their pose, and
			// ComputeBounds must run before ResetGroundBase reads LocalBounds.
			ResetRoomData( roomInfo );
			ResetEntrance( m_presetInfo, roomInfo );
			ResetExit( m_presetInfo, roomInfo );
			ResetEnvironments( m_presetInfo, roomInfo );
			ResetCollisionBoxes( m_presetInfo, roomInfo );
			ResetRoomAccessBlockers( m_presetInfo, roomInfo );

			gameObject.name = roomInfo.Name;
			ComputeBounds();
			ResetGroundBase( m_presetInfo );
			
			// Static batching combines the meshes under the room, so it runs after every child has
			// been created.
			StaticBatchingUtility.Combine( gameObject );
		}
		
		/// <summary>
		/// Turns on the shadow object matching each environment's quarter-turn, so Shadows needs
		/// four entries. Example: y 265 gives 2.94, rounds to 3, index 3; y 350 gives 3.89, rounds
		/// to 4, and 4 % 4 gives index 0.
		/// </summary>
		public void EnableShadows()
		{
			for( int i = 0; i < m_environments.Count; ++i )
			{
				GameObject object3d = m_environments[i];
				EnvironmentMeshWithShadows meshWithShadows = object3d.GetComponent<EnvironmentMeshWithShadows>();
				if( meshWithShadows != null )
				{
					float yAngle = object3d.transform.rotation.eulerAngles.y;
					if( yAngle < 0.0f )
					{
						yAngle += 360.0f;
					}
					yAngle /= 90.0f;
					yAngle = Mathf.Round( yAngle );
					yAngle %= 4.0f;
					meshWithShadows.Shadows[(int)yAngle].SetActive( true );
				}
			}
		}

		/// <summary>
		/// Room-local position only; the orientation in the tile transform is ignored.
		/// </summary>
		public Vector3 RoomPositionToLocalPosition( MightyTileTransform transform )
        {
            Vector3 offset = ComputePosition( transform, m_presetInfo, m_roomInfo );
            return offset;
        }
        
		/// <summary>
		/// Same local position, taken through the room's transform into world space.
		/// </summary>
		public Vector3 RoomPositionToWorldPosition( MightyTileTransform transform )
        {
            Vector3 offset = ComputePosition( transform, m_presetInfo, m_roomInfo );

            Vector3 worldPos = base.transform.localToWorldMatrix.MultiplyPoint( offset );
            return worldPos;
        }
        
		public MightyTileTransform WorldPositionToRoomPosition( Transform worldTransform )
		{
			MightyTileTransform tranform = WorldPositionToRoomPosition( worldTransform.position );
			// The world rotation is turned 180 degrees around up, matching the 180-degree turn
			// InstanciateEnvironement adds; scale is copied from lossyScale.
			tranform.LocalOrientation = Quaternion.AngleAxis (-180, Vector3.up) * worldTransform.rotation;
			tranform.LocalScale = worldTransform.lossyScale;
			return tranform;
		}
		
		/// <summary>
		/// Reverses ComputePosition on x and z only; y is left at its default. Example: tile size 2
		/// and local x 5.3 give index RoundToInt(2.65) = 3 and offset (5.3 - 6) / 2 = -0.35, in
		/// tile units rounded to two decimals. Mathf.RoundToInt rounds .5 to the even integer.
		/// </summary>
		public MightyTileTransform WorldPositionToRoomPosition( Vector3 worldPosition )
        {
            Vector3 localPos = transform.worldToLocalMatrix.MultiplyPoint( worldPosition );
			
			Vector3 tileSize = m_presetInfo.GetTileSize();
			MightyTileTransform result = new MightyTileTransform();
			result.TileIndex.x = Mathf.RoundToInt( localPos.x / tileSize.x );
			result.TileIndex.y = Mathf.RoundToInt( localPos.z / tileSize.z );
			
			result.LocalPosition.x = (float)Math.Round( ( localPos.x - result.TileIndex.x * tileSize.x ) / tileSize.x, 2 );
			result.LocalPosition.z = (float)Math.Round( ( localPos.z - result.TileIndex.y * tileSize.z ) / tileSize.z, 2 );
			
			return result;
        }

		/// <summary>
		/// Expand grows each extent by half the amount, so a negative reduce shrinks the box. The
		/// clamp limits shrinking to halving: extents.x 10 and reduce -30 become -10, leaving
		/// extents 5. Y is not expanded, so the point must also lie within the 3-unit height band.
		/// </summary>
		public bool Contains( Vector3 worldPosition, float reduce )
        {
			Bounds bounds = m_bounds;
			Vector3 localPosition = transform.worldToLocalMatrix.MultiplyPoint( worldPosition );
			float expendX = Mathf.Max( reduce, -bounds.extents.x );
			float expendZ = Mathf.Max( reduce, -bounds.extents.z );
			bounds.Expand( new Vector3( expendX, 0.0f, expendZ ) );
			return bounds.Contains( localPosition );
		}

		/// <summary>
		/// Example: pivot (2,0,3), tile size (2,1,2) and room size 5x4 give centre (4,0,6) and size
		/// (10,3,8).
		/// </summary>
		private void ComputeBounds()
		{
			Vector3 tileSize = m_presetInfo.GetTileSize();
			m_bounds.center = VectorUtils.multiply( Pivot, tileSize );
			m_bounds.size = new Vector3( Size.x * tileSize.x, 3.0f, Size.y * tileSize.z );
		}
				
		/// <summary>
		/// Door blocker objects are in m_roomAccessBlockers, so they are destroyed here;
		/// m_closeDoors, the index and the last-room flag are kept.
		/// </summary>
		public void Clear()
		{
			ObjectHelpers.DestroyObjects( m_environments );
			ObjectHelpers.DestroyObjects( m_collisionBoxes );
			ObjectHelpers.DestroyObjects( m_roomAccessBlockers );

			ObjectHelpers.DestroyObject( m_entrance );
			ObjectHelpers.DestroyObject( m_exit );
			ObjectHelpers.DestroyObject( m_groundBase );
			
			m_environments.Clear();
			m_collisionBoxes.Clear();
			m_roomAccessBlockers.Clear();
			m_roomInfo = null;
			m_presetInfo = null;
			m_nbSpawners = 0;
		}
		
		private void ResetRoomData( RoomInfo roomInfo )
		{
			m_roomInfo = roomInfo;
		}

		private void ResetRoomAccessBlockers( PresetInfo presetInfo, RoomInfo roomInfo )
		{
			if( m_closeDoors )
			{
				m_entranceBlocker = ResetAccessBlocker( presetInfo, true );
				m_exitBlocker = ResetAccessBlocker( presetInfo, false );
			}
		}
	
		/// <summary>
		/// The door is placed at the anchor's position and local rotation, then parented with its
		/// world pose kept. It is listed in m_roomAccessBlockers so Clear destroys it.
		/// </summary>
		private RoomAccessBlocker ResetAccessBlocker( PresetInfo presetInfo, bool isEntrance )
		{
			Transform doorAnchor = ( isEntrance ) ? m_entrance.transform : m_exit.transform;
			GameObject doorObject = ObjectHelpers.InstanciatePrefab( presetInfo.Door, doorAnchor.position, doorAnchor.localRotation );
			RoomAccessBlocker doorBlockerComponent = doorObject.AddComponent<RoomAccessBlocker>();
			BoxCollider boxCollider = doorObject.AddComponent<BoxCollider>();
			boxCollider.size = ComputeDoorColliderSize( m_presetInfo, doorObject );

			doorObject.layer = MightyGlobals.GetEnvironmentExcludePlayerCollisionLayer();
			doorObject.transform.SetParent( base.transform );
			doorBlockerComponent.SetBlockerType( isEntrance, presetInfo );
			doorBlockerComponent.ApplyMaterial();

			m_roomAccessBlockers.Add( doorObject );
			return doorBlockerComponent;
		}
		
		/// <summary>
		/// Collider is two tiles wide, at least 5 high and half a tile deep. Example: tile (2,1,2)
		/// and a rendered height of 3 give (4,5,1).
		/// </summary>
		private Vector3 ComputeDoorColliderSize( PresetInfo m_presetInfo, GameObject door )
		{
			Renderer doorRenderer = door.GetComponent<Renderer>();
			float doorSizeY = ( doorRenderer == null ) ? 0.0f : doorRenderer.bounds.size.y;
			return new Vector3( m_presetInfo.GetTileSize().x * 2.0f
								, Mathf.Max( doorSizeY, 5.0f )
								, m_presetInfo.GetTileSize().z / 2.0f );
		}

		/// <summary>
		/// Scale is the room size divided by 10: a 20x30 room gives (2,1,3). The base sits at the
		/// bounds centre on y 0, and its mesh gets the Environment alias material.
		/// </summary>
		private void ResetGroundBase( PresetInfo presetInfo )
		{
			IntVector2 roomSize = m_roomInfo.Size;
			Vector3 scale = new Vector3( roomSize.x / 10f, 1, roomSize.y / 10f );
			Vector3 position = LocalBounds.center;
			MeshRenderer groundRenderer = null;

			position.y = 0.0f;
			m_groundBase = ObjectHelpers.InstanciatePrefab( presetInfo.GroundBase, position, Quaternion.identity );
			m_groundBase.transform.SetParent( transform);
			m_groundBase.transform.localScale = scale;
			
			groundRenderer = m_groundBase.GetComponentInChildren<MeshRenderer>();
			if( groundRenderer != null )
			{
				groundRenderer.sharedMaterial = SingletonMonoBehaviour<MightyDataManager>.Instance.GetMaterialFromAlias( MightyMaterialAlias.Environment, false );
			}
		}

		/// <summary>
		/// Returns null when the preset cannot create the element, and the caller skips it. After
		/// parenting, ApplyTransform sets the pose again, then a 180-degree turn about local y is
		/// added.
		/// </summary>
		private GameObject InstanciateEnvironement( EnvironmentInfo environmentInfo )
		{
			MightyTileTransform listedTransform = environmentInfo.Transform;
			MightyDataManager dataManager = SingletonMonoBehaviour<MightyDataManager>.Instance;
			
			Vector3 position = ComputePosition( listedTransform, m_presetInfo, m_roomInfo );
			Quaternion orientation = ComputeOrientation( listedTransform, ShouldHaveSnappedOrientation( m_presetInfo, environmentInfo ) );
            GameObject go = null;
			go = m_presetInfo.InstanciatePrefab(dataManager, environmentInfo.Alias, environmentInfo.ElementIndex, position, orientation, true);
			if (go == null)
			{
				return null;
			}
			go.transform.SetParent(this.gameObject.transform);
			ApplyTransform( listedTransform, m_presetInfo, m_roomInfo, go, ShouldHaveSnappedOrientation( m_presetInfo, environmentInfo ) );
            go.transform.Rotate( 0, 180, 0 );
			
			return go;
		}

		/// <summary>
		/// World-space union of all child renderer bounds, or a zero-size box at the object's
		/// position when there are none.
		/// </summary>
		private static Bounds ComputeBounds( GameObject go )
		{
			Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
			if( renderers.Length == 0 )
			{
				return new Bounds( go.transform.position, Vector3.zero );
			}
			Bounds bounds = renderers[0].bounds;
			for (int i = 1; i < renderers.Length; ++i)
			{
				bounds.Encapsulate( renderers[i].bounds );
			}
			return bounds;
		}
		/// <summary>
		/// Each created environment gets an EnvironmentElement that keeps its source info; failed
		/// ones are skipped, so m_environments can be shorter than the layout list.
		/// </summary>
		private void ResetEnvironments( PresetInfo presetInfo, RoomInfo roomInfo )
		{
			for( int i = 0; i < roomInfo.Environments.Count; ++i )
			{
				EnvironmentInfo environmentInfo = roomInfo.Environments[i];
				
				GameObject environment = InstanciateEnvironement( environmentInfo );
				
				if( environment != null )
				{
					EnvironmentElement environmentElement = environment.AddComponent<EnvironmentElement>();
					environmentElement.Info = environmentInfo;
					m_environments.Add( environment );
				}
			}
		}

		/// <summary>
		/// Props snap to quarter turns only when they cast shadows, which keeps EnableShadows'
		/// quarter-turn lookup aligned; every other alias always snaps.
		/// </summary>
		private static bool ShouldHaveSnappedOrientation( PresetInfo preset, EnvironmentInfo environment )
		{
			switch ( environment.Alias )
			{
			case EnvironmentAliases.Prop:
				return IsShadowCaster( preset, environment );
			default:
				return true;
			}
		}

		private static bool IsShadowCaster( PresetInfo preset, EnvironmentInfo environment )
		{
			// False when the preset or environment is null, or when the preset has no such
			// element.
			bool result = false;
			if( preset != null && environment != null )
			{
				PresetElement element = preset.GetElement( environment.Alias, environment.ElementIndex, false );
				if( element != null )
				{
					result = element.Caster;
				}
			}
			return result;
		}

		/// <summary>
		/// Example: with the entrance found on the Right side and tile depth 2, the connexion point
		/// is the anchor position with z + 2.
		/// </summary>
		private void ResetEntrance( PresetInfo presetInfo, RoomInfo roomInfo )
	    {
	        RoomEntranceInfo entranceInfo = roomInfo.Entrance;
			
			m_entranceComponent = m_entrance.AddComponent<MightyRoomEntrance>();
			
			CardinalDirectionHelper.CardinalDirections direction = CardinalDirectionHelper.FindDirection( this, entranceInfo.Transform.TileIndex );
			
			m_entranceComponent.Reset( entranceInfo );
			m_entrance.transform.SetParent( this.gameObject.transform );
			ApplyTransform( entranceInfo.Transform, presetInfo, roomInfo, m_entrance );

			Vector3 offset = m_entrance.transform.position;
			
			switch( direction )
			{
				case CardinalDirectionHelper.CardinalDirections.Top:
					offset.x -= presetInfo.GetTileSize().x;
					break;
				case CardinalDirectionHelper.CardinalDirections.Bottom:
					offset.x += presetInfo.GetTileSize().x;
					break;
				case CardinalDirectionHelper.CardinalDirections.Left:
					offset.z -= presetInfo.GetTileSize().z;
					break;
				case CardinalDirectionHelper.CardinalDirections.Right:
					offset.z += presetInfo.GetTileSize().z;
					break;
				default:
					break;
			}
			
			m_entranceConnexionPoint = offset;
		}
		
		private void ResetExit( PresetInfo presetInfo, RoomInfo roomInfo )
		{
			RoomExitInfo exitInfo = roomInfo.Exit;
			
			// Without exit info the exit anchor gets no component and stays unparented.
			if( exitInfo != null )
			{
				m_exitComponent = m_exit.AddComponent<MightyRoomExit>();
				m_exitComponent.Reset( exitInfo );
				m_exit.transform.SetParent( this.gameObject.transform );
				ApplyTransform( roomInfo.Exit.Transform, presetInfo, roomInfo, m_exit );
			}
		}

		/// <summary>
		/// Each box is placed by ApplyTransform before parenting, which keeps its world pose.
		/// Example: Size x 3 and z 2 with tile x 2 give (6, 0.1, 4). Carving NavMeshObstacles cut
		/// the same footprint out of the navmesh.
		/// </summary>
		private void ResetCollisionBoxes( PresetInfo presetInfo, RoomInfo roomInfo )
		{
       		GameObject collisionBoxes = new GameObject("CollisionBoxes");
				
        	foreach( CollisionBoxInfo collisionBoxInfo in roomInfo.CollisionBoxes )
			{
				GameObject collisionBox = new GameObject("CollisionBox");
				BoxCollider collider = collisionBox.AddComponent<BoxCollider>();
                UnityEngine.AI.NavMeshObstacle navMeshObstacle = collisionBox.AddComponent<UnityEngine.AI.NavMeshObstacle>();
                
				Vector3 tileSize = presetInfo.GetTileSize();
				Vector3 size = new Vector3( collisionBoxInfo.Size.x * tileSize.x, 0.1f, collisionBoxInfo.Size.z * tileSize.x);
				
				m_collisionBoxes.Add( collisionBox );
							
				ApplyTransform( collisionBoxInfo.Transform, presetInfo, roomInfo, collisionBox );
				collisionBox.transform.SetParent( collisionBoxes.transform );

				collider.size = size;

				navMeshObstacle.carving = true;
                navMeshObstacle.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
                navMeshObstacle.size = size;
	
				// Only an exact BlockProjectile flag value selects the layer that also stops
				// projectiles.
				if (collisionBoxInfo.ColliderFlags == CollisionBoxInfo.BlockProjectile)
                {
					collisionBox.layer = MightyGlobals.GetEnvironmentCollisionLayer();
                }
                else
                {
                    collisionBox.layer = MightyGlobals.GetEnvironmentMinusProjectileCollisionLayer();
                }
			}

			collisionBoxes.transform.SetParent( gameObject.transform, true );
			m_collisionBoxes.Add( collisionBoxes );
		}

		/// <summary>
		/// Writes world-space position and rotation computed from the tile transform.
		/// </summary>
		private static void ApplyTransform( MightyTileTransform transform
											, PresetInfo preset
											, RoomInfo roomInfo
											, GameObject obj
											, bool snapOrientation = true )
		{
			obj.transform.position = ComputePosition( transform, preset, roomInfo );
			obj.transform.rotation = ComputeOrientation( transform, snapOrientation );
		}

		/// <summary>
		/// LocalPosition.y is counted in both terms. Example: tile (3,4), local (0.25,0.5,-0.1) and
		/// tile size (2,1,2) give (6,0.5,8) + (0.5,0.5,-0.2) = (6.5,1.0,7.8).
		/// </summary>
		private static Vector3 ComputePosition( MightyTileTransform transform
								, PresetInfo preset
								, RoomInfo roomInfo )
		{
			Vector3 tileSize = preset.GetTileSize();
			Vector3 tileOffset = new Vector3( transform.TileIndex.x * tileSize.x, 
											 transform.LocalPosition.y * tileSize.y, 
											 transform.TileIndex.y * tileSize.z );
			return tileOffset + VectorUtils.multiply( transform.LocalPosition, tileSize );
		}
		
		/// <summary>
		/// Snaps only yaw to the nearest quarter turn and keeps x and z. Example: y 134 gives 1.49,
		/// which rounds to 1, giving 90; y 315 gives 3.5, which rounds to 4, then 0.
		/// </summary>
		private static Quaternion ComputeOrientation( MightyTileTransform transform
													, bool snapOrientation = true )
		{
			if( !snapOrientation )
			{
				return transform.LocalOrientation;
			}
			
			Vector3 euler = transform.LocalOrientation.eulerAngles;
				
			float yAngle = euler.y;
			if( yAngle < 0.0f )
			{
				yAngle += 360.0f;
			}
			yAngle /= 90.0f;
			yAngle = Mathf.Round( yAngle );
			yAngle %= 4.0f;
			yAngle *= 90.0f;
			euler.y = yAngle;
			
			return Quaternion.Euler( euler );
		}
    }
}
