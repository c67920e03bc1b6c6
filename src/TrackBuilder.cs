using UnityEngine;
using System; 
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ResourceMan;


#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

public class TrackBuilder : MonoBehaviour
{
    public TrackBuilderData data;

    [Header("~~ Temp Objects Below - Do not edit ~~")]
    public TrackLayerMatrix laneItemMatrix;
    public TrackLayerMatrix boostLayerMatrix;
    Dictionary<string, TrackNodePool> trackPoolsDict; 

    public DecorationLevel decorationLevel
    {
        get;
        private set;
    }

    //Pool structure - minimise scene heirarchy at edit time
    [SerializeField, HideInInspector]
    private Transform _trackPoolGroup;
    public Transform trackPoolsGroup
    { 
        get 
        {
            if( _trackPoolGroup == null ) 
            { 
                _trackPoolGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform( transform, "Track Pools" );
                _trackPoolGroup.gameObject.SetActive(false);
            }
            
            return _trackPoolGroup;  
        }
    }
    [SerializeField, HideInInspector ]
    private Transform _layerMatrixGroup;
    public Transform layerMatrixGroup
    {
        get
        {
            if (_layerMatrixGroup == null)
            {
                _layerMatrixGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Layer Matrices");
                _layerMatrixGroup.gameObject.SetActive(false);
            }
            return _layerMatrixGroup;
        }
    } 
    [ HideInInspector, SerializeField ]
    private Transform _activePooledTrackGroup;
    public Transform activePooledTrackGroup
    { 
        get 
        {
            if( _activePooledTrackGroup == null ) 
            { 
                _activePooledTrackGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform( transform, "Active Pooled Tracks" );
            }
            
            return _activePooledTrackGroup;  
        }
    }

    [SerializeField]
    ResourceMan.Context[] loadedAssetThemes;

    [Serializable]
    public class ThemedLayerMatrices : ValidationUtility.IValidatable
    {
        public ResourceMan.Context theme;
        public Transform group;      //Group structure - to minimize scene hierarchy at edit time
        public TrackLayerMatrix baseMesh;
        public TrackLayerMatrix decorations;
        
        public void RunValidation()
        {
            baseMesh.ValidateForTheme(theme);
            decorations.ValidateForTheme(theme);
        }
    }
    [Header("Asset & Object pools")]
    public ThemePoolGroup layerAssetPools;
    public ObjectPoolGroup layerObjectPools;
    public Dictionary<ResourceMan.Context, ThemedLayerMatrices> themedLayerMatrices = new Dictionary<ResourceMan.Context, ThemedLayerMatrices>();

    [Header("Track Placement & Management")]
    public List<TrackQueueItem> queue;
    public int queuePos;
    public float approxTotalTrackDistance;
    public List<TrackNode> activeTracks = new List<TrackNode>();
    public List<TrackNodePool> trackPools = new List<TrackNodePool>();

    public float objectRangeAhead = 200f;
    public float objectRangeBehind = 100f;
    public float assetRangeAhead = 100f;        
    public float assetRangeBehind = 50f;
    public const float kAssetRangeMultiplier = 0.9f;
    public const float kObjectRangeMultiplier = 1f;

    //Tips of a node tree can be none, one, or many, so a pooled list is used here
    List<TrackNode> scratchAddTrack_tips = new List<TrackNode>( 16 );
        
    public IEnumerator BuildAll( 
            ResourceMan.Context pCoreThemeContext, 
            IList<ResourceMan.Context> pAllThemes, 
            IList<ResourceMan.Context> pLoadThemes, 
            DecorationLevel pDecorationLevel, 
            YieldTimer pYieldTimer, 
            Action<float> pOnProgress = null )
    {
        List<IEnumerator> jobs = new List<IEnumerator>();
        List<string> jobNames = new List<string>();

        //Build base track pools first - this means that timing for building load matrix can be measured independently below. 
        jobs.Add( BuildTrackPools( pYieldTimer, ( float progress ) => { if( pOnProgress != null ) pOnProgress( (0 + progress )/3f ); } ) );
        jobNames.Add( "Build Track Pool" );

        jobs.Add( LoadAllLayerMatrices( pCoreThemeContext, pAllThemes, pDecorationLevel, pYieldTimer, ( float progress ) => { if( pOnProgress != null ) pOnProgress( (1 + progress )/3f ); } ) );
        jobNames.Add( "Load layer matrices" );

        jobs.Add( BuildPoolRequirements( pYieldTimer, ( float progress ) => { if( pOnProgress != null ) pOnProgress( (2 + progress )/3f ); } ) );
        jobNames.Add( "Build requirements" );

        for( int i=0; i<jobs.Count; i++ )
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            while( jobs[i].MoveNext() )
            {
                sw.Stop();
                yield return jobs[i].Current;
                sw.Start();
                pYieldTimer.ResumedFromYield();
            }
        }
        if( pOnProgress != null ) pOnProgress( 1f );
    }
    IEnumerator UnloadUnusedAssets( Action<float> pOnProgress = null  )
    {
        int job=0;
        
        //Frees resources - there is a big delay here for the garbage collector to do its job.
        Resources.UnloadUnusedAssets();           
        yield return null;          //Give it a frame to start doing its thing
        System.GC.Collect();

        //Want to make sure that we're not leaking through the file system
        //Wait for a few seconds total from the start here - 200ms
        float timeStart = Time.realtimeSinceStartup;
        while( Time.realtimeSinceStartup-timeStart < 0.2f )
        {
            if( pOnProgress != null ) pOnProgress( ( job + ( Time.realtimeSinceStartup - timeStart ) / 0.2f )/1f );
            yield return null;
        }
        job++;
    }
    public int loadedAssetThemesCount
    {
        get
        {
            return (loadedAssetThemes == null)? 0 : loadedAssetThemes.Length;
        }
    }
    public Context GetLoadedAssetTheme( int pIndex )
    {
        return loadedAssetThemes[ pIndex ];
    }
    public bool IsAssetThemeLoaded( Context pContext )
    {
        if( loadedAssetThemes != null )
        {
            for( int i=0; i<loadedAssetThemes.Length; i++ )
            {
                if( loadedAssetThemes[i].Equals( pContext ) )
                {
                    return true;
                }
            }
        }
        return false;
    }
    public IEnumerator UpdatePoolsForThemes( IList<ResourceMan.Context> pThemes, YieldTimer pYieldTimer, Action<float> pOnProgress = null )
    {
        loadedAssetThemes = null; //Flag pools as not OK

        List<IEnumerator> jobs = new List<IEnumerator>();
        List<string> jobNames = new List<string>();

        //Update the pools
        jobs.Add( UpdatePoolTargetInstanceCounts( pThemes, assetPoolMultiplier, objectPoolMultiplier, pYieldTimer, ( float progress ) => { if( pOnProgress != null ) pOnProgress( (0 + progress )/4f ); } ) );
        jobNames.Add( "Create pools and load target objects" );
        //Then set the actual instances counts to meet reqs.
        jobs.Add( UpdatePoolActualInstanceCounts( TrackAssetPoolGroup.UpdateType.Destroy, pYieldTimer, ( float progress ) => { if( pOnProgress != null ) pOnProgress( (1 + progress )/4f ); } ) );
        jobNames.Add( "Decrease pool sizes to target instance counts" );
        //Destroy assets in scene that might best be stored on the renderer. 
        jobs.Add( UnloadUnusedAssets( ( float progress ) => { if( pOnProgress != null ) pOnProgress( (2 + progress )/4f ); }  ) );
        jobNames.Add( "Unload unused elements BEFORE loading in new items" );
        //Then increase it to target counts - we do this in a seperate pass to remove peak scene size - dependant on the effecicy of the above unloading operation / GC completion
        jobs.Add( UpdatePoolActualInstanceCounts( TrackAssetPoolGroup.UpdateType.Add, pYieldTimer, ( float progress ) => { if( pOnProgress != null ) pOnProgress( (3 + progress )/4f ); } ) );
        jobNames.Add( "Increase pool sizes to target sizes" );

        for( int i=0; i<jobs.Count; i++ )
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while( jobs[i].MoveNext() )
            {
                if( pYieldTimer.ShouldYield() )
                {
                    sw.Stop();
                    yield return jobs[i].Current;
                    sw.Start();
                    pYieldTimer.ResumedFromYield();
                }
            }
        }

        loadedAssetThemes = new ResourceMan.Context[pThemes.Count];
        for( int i=0; i<pThemes.Count; i++ )
        {
            loadedAssetThemes[i] = pThemes[i];
        }
        if( pOnProgress != null ) pOnProgress( 1f );
    }
    public void DestroyAll()
    {
        CullActiveTracks();
        DestroyTrackPool();
        DestroyTrackLayerMatrices();
        DestroyAllPools();
    }

    public IEnumerator LoadAllLayerMatrices( ResourceMan.Context pCoreThemeContext, IList<ResourceMan.Context> pAllThemes, DecorationLevel pDecorationLevel, YieldTimer pTimer, Action<float> pOnProgress = null  )
    {
        LoadCoreLayerMatrices( pAllThemes, pCoreThemeContext, pDecorationLevel );   
        if( pOnProgress != null ) pOnProgress( 1f/( pAllThemes.Count + 1 ) );

        if( pTimer.ShouldYield() )
        {
            yield return null;
            pTimer.ResumedFromYield();
        }

        for( int i=0; i<pAllThemes.Count; i++ )
        {
            LoadThemedTrackLayerMatrices( pAllThemes, pAllThemes[i] );
            if( pOnProgress != null ) pOnProgress( ( i+1f )/( pAllThemes.Count+ 1 ) );

            if( pTimer.ShouldYield() )
            {
                yield return null;
                pTimer.ResumedFromYield();
            }
        }
    }
    public void LoadCoreLayerMatrices( IList<ResourceMan.Context> pAllThemes, ResourceMan.Context pThemeContext, DecorationLevel pDecorationLevel )
    {
        //Sometimes build happens on empty track set
        if( string.IsNullOrEmpty( data.laneitemMatrixPath ) || string.IsNullOrEmpty( data.boostLayerMatrixPath ) )
        {
            return;
        }
        decorationLevel = pDecorationLevel;

        ResourceMan.ResMan.Instance.PushThemeContext( pThemeContext );

        TrackLayerMatrixData laneItemMatrixData = ResourceMan.ResMan.Instance.LoadObject<TrackLayerMatrixData>( data.laneitemMatrixPath );
        laneItemMatrixData.RunValidation();

        laneItemMatrix = new GameObject( "LaneItemMatrix" ).AddComponent<TrackLayerMatrix>();
        laneItemMatrix.transform.parent = layerMatrixGroup;
        laneItemMatrix.SetData( pAllThemes, laneItemMatrixData, trackPoolsDict, decorationLevel );

        //Boost Layer Matrix
        TrackLayerMatrixData boostLayerMatrixData = ResourceMan.ResMan.Instance.LoadObject<TrackLayerMatrixData>( data.boostLayerMatrixPath );
        boostLayerMatrixData.RunValidation();

        boostLayerMatrix = new GameObject( "BoostLayerMatrix" ).AddComponent<TrackLayerMatrix>();
        boostLayerMatrix.transform.parent = layerMatrixGroup;
        boostLayerMatrix.SetData( pAllThemes, boostLayerMatrixData, trackPoolsDict, decorationLevel );

        ResourceMan.ResMan.Instance.PopThemeContext();
    }

    public void LoadThemedTrackLayerMatrices( IList<ResourceMan.Context> pAllThemes, ResourceMan.Context matrixThemeContext )
    {
        ThemedLayerMatrices themedLayerMatrix = new ThemedLayerMatrices();
        themedLayerMatrix.group = new GameObject( matrixThemeContext.ToString() ).transform;
        themedLayerMatrix.group.parent = layerMatrixGroup;
        themedLayerMatrix.theme = matrixThemeContext;

        ResourceMan.ResMan.Instance.PushThemeContext( matrixThemeContext );

        //Core layer matrices have been loaded before ( they are also the fallback )
        //Load themed meta matrices...

        TrackLayerMatrixData layerMatrixData = ResourceMan.ResMan.Instance.LoadObject<TrackLayerMatrixData>( data.baseMeshMatrixPath );
        if( layerMatrixData == null )
        {
            UnityEngine.Debug.LogError( string.Format( "TrackBuilder could not load baseMeshMatrixPath supplied by TrackBuilder data: \n baseMeshMatrixPath: {0}\n TrackBuilderData: {1}\n ThemeContext: {2}\n",
                data.baseMeshMatrixPath, 
                data.name,
                matrixThemeContext ), 
                data.gameObject );
        }
        else
        {
            layerMatrixData.RunValidation();

            themedLayerMatrix.baseMesh = new GameObject( ResourceMan.ResMan.PrettyAssetName( data.baseMeshMatrixPath ) ).AddComponent<TrackLayerMatrix>();
            themedLayerMatrix.baseMesh.transform.parent = themedLayerMatrix.group;
            themedLayerMatrix.baseMesh.SetData( pAllThemes, layerMatrixData, trackPoolsDict, decorationLevel );
        }

        layerMatrixData = ResourceMan.ResMan.Instance.LoadObject<TrackLayerMatrixData>( data.decorationMatrixPath );
        if( layerMatrixData == null )
        {
            UnityEngine.Debug.LogError( string.Format( "TrackBuilder could not load decorationMatrixPath supplied by TrackBuilder data: \n decorationMatrixPath: {0}\n TrackBuilderData: {1}\n ThemeContext: {2}\n",
                data.decorationMatrixPath, 
                data.name,
                matrixThemeContext ), 
                data.gameObject );
        }
        else
        {
            layerMatrixData.RunValidation();

            themedLayerMatrix.decorations = new GameObject( ResourceMan.ResMan.PrettyAssetName( data.decorationMatrixPath ) ).AddComponent<TrackLayerMatrix>();
            themedLayerMatrix.decorations.transform.parent = themedLayerMatrix.group;
            themedLayerMatrix.decorations.SetData( pAllThemes, layerMatrixData, trackPoolsDict, decorationLevel );
        }

        ResourceMan.ResMan.Instance.PopThemeContext();

        themedLayerMatrices.Add( matrixThemeContext, themedLayerMatrix );
    }    
    public void DestroyTrackLayerMatrices()
    {
        DestroyThemedTrackLayerMatrices();
        DestroyImmediate( layerMatrixGroup.gameObject );
        laneItemMatrix = null;
        boostLayerMatrix = null;
    }
    
    public void DestroyThemedTrackLayersMatrices( Context themeContext )
    {
        ThemedLayerMatrices themedLayerMatrix = themedLayerMatrices[themeContext];
        DestroyImmediate( themedLayerMatrix.group.gameObject );
        themedLayerMatrices.Remove( themeContext );
    }

    public void DestroyThemedTrackLayerMatrices()
    {
        if( themedLayerMatrices != null )
        {
            List<ResourceMan.Context> destroyThemes = new List<ResourceMan.Context>( themedLayerMatrices.Keys );
            for( int i = 0; i < destroyThemes.Count; i++ )
            {
                DestroyThemedTrackLayersMatrices( destroyThemes[i] );
            }
        }
    }
    public IEnumerator BuildPoolRequirements( YieldTimer pYieldTimer, Action<float> pProgessReport )
    {
        List<TrackLayerMatrix> matrices = new List<TrackLayerMatrix>();

        if( laneItemMatrix != null )
        {
            matrices.Add( laneItemMatrix );
        }
        if( boostLayerMatrix != null )
        {
            matrices.Add( boostLayerMatrix );
        }

        var e = themedLayerMatrices.GetEnumerator();
        while( e.MoveNext() )
        {
            ThemedLayerMatrices layerMatrix = e.Current.Value;

            if( e.Current.Value.baseMesh != null )
            {
                matrices.Add( e.Current.Value.baseMesh );
            }
            if( e.Current.Value.decorations != null )
            {
                matrices.Add( e.Current.Value.decorations );
            }

            MoonBug.Log( string.Format( "[TrackBuilder] Building AssetRequirements for theme context {0}", layerMatrix.theme ), false );
        }

        for( int i=0; i<matrices.Count; i++ )
        {
            var task = matrices[i].BuildPoolRequirements( 
                decorationLevel, 
                ( assetRangeAhead + assetRangeBehind ) * kAssetRangeMultiplier, 
                ( objectRangeAhead + objectRangeBehind ) * kObjectRangeMultiplier, 
                pYieldTimer,
                ( progress ) => { if( pProgessReport != null) pProgessReport( (i+progress)/matrices.Count ); } );
            while( task.MoveNext() )
            {
                if( pYieldTimer.ShouldYield() )
                {
                    yield return task.Current;
                    pYieldTimer.ResumedFromYield();
                }
            }
        }
    }
    public TrackNode current
    {
        get; private set;
    }

    public TrackNode NextFromQueue()
    {
        return AddTrack( queue[queuePos] );
    }

    //NOTE: this triggers an unfortunate script reload and Unity 5.5 (alpha 4 ) complains about trying to serialise a null - even if only to see it's null....!
    [System.Diagnostics.Conditional( "UNITY_EDITOR" )]
    static public void ContextLostCheck( object nullCheck )
    {
        if( nullCheck == null )
        {
            ThrowContextLostException();
        }
    }
    static public void ThrowContextLostException()
    {
        throw new System.Exception( "Context has been lost. This will happen if Unity re-compiles. Rebuild track builder." );
    }

    //Cannot add a new node without being sure of the parents
    public TrackNode AddTrack( TrackQueueItem pItem, int pTipId = 0 )
    {
        if( !themedLayerMatrices.ContainsKey( pItem.themeContext ) )
        {
            UnityEngine.Debug.LogError( "Cannot add TrackQueueItem as Layer Meta is not loaded for theme context:" + pItem.themeContext);
            return null;
        }
        if( !IsAssetThemeLoaded( pItem.themeContext ))
        {
            UnityEngine.Debug.LogError( "Cannot add TrackQueueItem as Assets Pools are not loaded for Theme Context:" + pItem.themeContext );
            return null;
        }

        scratchAddTrack_tips.Clear();
        if( current != null ) 
        { 
            current.FindTips( ref scratchAddTrack_tips );
        }

        TrackNodePool pool;
        trackPoolsDict.TryGetValue( pItem.trackPrefabPath, out pool );

        TrackNode node = pool.TakeFromPool();
        node.transform.parent = activePooledTrackGroup;
        activeTracks.Add(node);
#if UNITY_EDITOR 
        EditorSceneManager.MarkSceneDirty( node.gameObject.scene );
#endif
        //Root addition
        if( current == null ) 
        { 
            current = node;
            current.transform.localPosition = Vector3.zero;
            current.transform.localRotation = Quaternion.identity;
        }
        else 
        { 
            //The child knows what node it want's to connect itself to.
            scratchAddTrack_tips[pTipId].ConnectChild( node, 0, 0 );
        }
        node.gameObject.SetActive(true);

        //Meta matrix
        ThemedLayerMatrices layerMatrixes;
        if( !themedLayerMatrices.TryGetValue( pItem.themeContext, out layerMatrixes ) )
        {
            throw new System.Exception( "[TrackBuilder] AddTrack: TrackLayerMatrix has not been built for theme context: " + pItem.themeContext );
        }

        TrackLayerMeta laneItemLayer=null;
        TrackLayerMeta baseMeshLayer=null;
        TrackLayerMeta decorationLayer=null;
        TrackLayerMeta boostLayer=null;

        if( laneItemMatrix!=null && !string.IsNullOrEmpty( pItem.laneitem ) && !laneItemMatrix.TryGetMeta( pItem.laneitem, out laneItemLayer ) )
        {
            throw new System.Exception( "[TrackBuilder] AddTrack: LaneItemMatrix TracklayerMatrix does not specify layer:" + pItem.laneitem + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + laneItemMatrix.name + " for theme context:" + pItem.themeContext + ")" );
        }
        if( boostLayerMatrix != null && !string.IsNullOrEmpty( pItem.boostLayer ) && !boostLayerMatrix.TryGetMeta( pItem.boostLayer, out boostLayer ) )
        {
            throw new System.Exception( "[TrackBuilder] AddTrack: LaneItemMatrix TracklayerMatrix does not specify layer:" + pItem.boostLayer + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + boostLayerMatrix.name + " for theme context:" + pItem.themeContext + ")" );
        }
        if( !string.IsNullOrEmpty( pItem.baseMesh ) && !layerMatrixes.baseMesh.TryGetMeta( pItem.baseMesh, out baseMeshLayer ) )
        {
            throw new System.Exception( "[TrackBuilder] AddTrack: BaseMesh TrackLayerMatrix does not specify layer:" + pItem.baseMesh + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + layerMatrixes.baseMesh.name+ " for theme context:" + pItem.themeContext + ")");
        }
        if( !string.IsNullOrEmpty( pItem.decoration ) && !layerMatrixes.decorations.TryGetMeta( pItem.decoration, out decorationLayer ) )
        {
            throw new System.Exception( "[TrackBuilder] AddTrack: Decorations TrackLayerMatrix does not specify layer:" + pItem.decoration + " can be used on " + pItem.trackPrefabPath + ". ( Layer Meta not found in themed Matrix:" + layerMatrixes.decorations.name+ " for theme context:" + pItem.themeContext + ")" );
        }

        node.AddTrackLayers( 
                pItem.speed, 
                pItem.themeContext,
                laneItemLayer, 
                baseMeshLayer, 
                boostLayer,
                decorationLayer, 
                laneItemLayer == null ? -1 : laneItemLayer.DequeueConfigIdx( pItem.speed ), 
                baseMeshLayer == null ? -1 : baseMeshLayer.DequeueConfigIdx( pItem.speed ), 
                decorationLayer == null ? -1 :decorationLayer.DequeueConfigIdx( pItem.speed ), 
                boostLayer == null ? -1 : boostLayer.DequeueConfigIdx( pItem.speed ) 
                );
        return node;
    }

    public bool TryGetPool( string pTrackPath, out TrackNodePool pPool )
    {
        return trackPoolsDict.TryGetValue( pTrackPath, out pPool );
    }

    public void SetCurrentNode( TrackNode pNode, int pCullStartOffset )
    {
        current = pNode;

        if( current != null )
        {
            //Mark that a track has been played
            current.parentPool.playCount++;

            TrackNode node = current;
            for( int i = 0; i < pCullStartOffset; i++ )
            {
                node = node.parentNode;
                if( node == null ) { return; }
            }

            CullBefore( node );
        }
        else
        {
            CullActiveTracks();
        }
    }
    public void CullActiveTracks()
    {
        current = null;
        while( activeTracks.Count > 0 )
        {
            TrackNode node = activeTracks[activeTracks.Count-1];
            if( node != null )
            {
                CullNode( node );
            }
            else
            {
                activeTracks.RemoveAt( activeTracks.Count-1 );
            }
        }
        DestroyImmediate( activePooledTrackGroup.gameObject );
    }
    private void CullNode( TrackNode pNode )
    {
        activeTracks.Remove( pNode );
        pNode.Disconnect();
        pNode.parentPool.ReturnToPool( pNode );
    }
    public void CullBefore( TrackNode node )
    {
        List<TrackNode> previousNodes = new List<TrackNode>();
        node.FindAllPrevious( ref previousNodes );

        for( int i = 0; i < previousNodes.Count; i++ )
        {
            CullNode( previousNodes[i] );
        }
    }

    public void UpdateFromCurrentNode( float pTravelT, TrackNode.LayerMgrFlags pUpdateLayers )
    {
        float traveldistance = current.GetApproximateDistanceFromTravelInTrack( pTravelT );

        current.UpdateNodeTree( traveldistance, objectRangeAhead, objectRangeBehind, assetRangeAhead, assetRangeBehind, TrackLayer.RangeType.Partial, pUpdateLayers );
    }
    public int FindActiveLayerCount()
    {
        if( current )
        {
            return current.FindRoot().FindMaxDepth( 0 );
        }
        return 0;
    }
    public int FindLayersAhead()
    {
        if( current )
        {
            return current.FindMaxDepth( 0 );
        }
        return 0;
    }

    public TrackNode FindActiveNodeWithTrack( TrackBase pTrackInstance )
    {
        for( int i = 0; i < activeTracks.Count; i++ )
        {
            if( activeTracks[i].trackInstance == pTrackInstance )
            {
                return activeTracks[i];
            }
        }
        return null;
    }
    //Fast way of finding closes node by Z pos of the spline
    public bool FindClosestNodeFast( float pPosZ, out TrackNode pNode, out float pTravelNormalised )
    {
        for( int n = 0; n < activeTracks.Count; n++ )
        {
            TrackNode node = activeTracks[n];
            float nodeStart = node.trackInstance.instance.transform.position.z;
            float nodeLength = node.GetApproxLength( );
            if( pPosZ < nodeStart + nodeLength )
            {
                pNode = node;
                pTravelNormalised = Mathf.Clamp01((pPosZ - nodeStart)/nodeLength );
                return pPosZ >= nodeStart;
            }
            if( n == activeTracks.Count - 1 )
            {
                pNode = node;
                pTravelNormalised = 1;
                return false;
            }
        }
        pNode = null;
        pTravelNormalised = 0;
        return false;
    }
    //More accurate but more work way of finding node closest to an observer position
    public TrackNode FindClosestNode( Vector3 pPos, out ClosestSplineResult pClosest  )
    {
        pClosest = new ClosestSplineResult();
        int closestIndex = -1;

        for( int n = 0; n < activeTracks.Count; n++ )
        {
            TrackNode node = activeTracks[n];
            ClosestSplineResult closest = node.trackInstance.FindClosestPointOnLanes( pPos );
            if( !pClosest.HasResult() || closest.distanceSqToSpline < pClosest.distanceSqToSpline )
            {
                pClosest = closest;  
                closestIndex = n;  
            }
        }
        if( closestIndex != -1 )
        {
            return activeTracks[closestIndex];
        }
        return null;
    }

    public int assetPoolMultiplier
    {
        get
        {
            return 2;
        }
    }
    public int objectPoolMultiplier
    {
        get
        {
            return 2;
        }
    }
    public IEnumerator UpdatePoolTargetInstanceCounts( IList<ResourceMan.Context> pActiveThemes, int pAssetPoolMultiplier, int pObjectPoolMultiplier, YieldTimer pYieldTimer, Action<float> pOnProgressReport = null )
    {
        //Clear out the counts / create the pooling structure.
        int job=0;
        Stopwatch sw = new Stopwatch();
        sw.Start();

        //-------------- Create
        if( layerAssetPools == null )
        { 
            layerAssetPools = new GameObject("Layer Asset Pools"). AddComponent<ThemePoolGroup>();
            layerAssetPools.transform.parent = transform;
            layerAssetPools.gameObject.SetActive( false );
        }
        else
        {
            layerAssetPools.ResetAllTargetInstances();
        }

        //Go through all load themes that share the combined asset pool
        {
            float tProgress = 0;
            for( int t=0; t<pActiveThemes.Count; t++ )
            {
                tProgress = (float)t/pActiveThemes.Count;

                Context themeContext = pActiveThemes[t];
                ThemedLayerMatrices themeMatrices;
                if( !themedLayerMatrices.TryGetValue( themeContext, out themeMatrices ) )
                {
                    continue;
                } 


                //NOTE ALWAYS HAVE TO REINIT EQUIREMENTS/ASSET POOL GROUPS
                List<TrackLayerMatrix> matrices = new List<TrackLayerMatrix>();
                if( laneItemMatrix != null )
                {
                    matrices.Add( laneItemMatrix );
                }
                if( boostLayerMatrix != null )
                {
                    matrices.Add( boostLayerMatrix );
                }
                if( themeMatrices.baseMesh != null )
                {
                    matrices.Add( themeMatrices.baseMesh );
                }
                if( themeMatrices.decorations != null )
                {
                    matrices.Add( themeMatrices.decorations );
                }

                //Collection up the number of prefabs in the matrices used by this theme
                Dictionary<string, AssetRequirement> assetReqs = TrackLayerMatrix.CombineAssetRequirements( matrices );

                for( int i=0; i<themeContext.count; i++ )
                {
                    TrackAssetPoolGroup group;
                    if( !layerAssetPools.TryGetAssetPoolGroup( themeContext[i], out group ) )
                    {
                        group = layerAssetPools.CreatePoolGroup( themeContext[i] );
                    }
                }
                
                int aPos = 0;
                float aProgress = 0;
                foreach( var pair in assetReqs )
                {   
                    aPos++;
                    aProgress = (float)aPos/assetReqs.Count;

                    AssetRequirement assReq = pair.Value;

                    //Only create entries in the pool for stuff our theme can see. 
                    for( int i=themeContext.count-1; i>=0; i-- )
                    {
                        string theme = themeContext[i];
                        if( ResourceMan.ResMan.Instance.HasFile( theme, assReq.assetPath ) )
                        {
                            TrackAssetPoolGroup group;
                            bool foundPooGroup = layerAssetPools.TryGetAssetPoolGroup( theme, out group );

                            AssetPool pool;
                            if( !group.TryGetAssetPool( assReq.assetPath, out pool ) )
                            {
                                IAssetFactory factory;

                                //if path doesn't support variations
                                if( TrackSystemHelper.GetAssetPathVariation( assReq.assetPath ) == -1 )
                                {
                                    UnityEngine.Object reference = ResMan.Instance.LoadObjectWithTheme<UnityEngine.Object>( theme, assReq.assetPath );
                                    factory = new TrackAssetFactory( new UnityEngine.Object[] { reference } );
                                    pool = group.AddAssetPool( factory, assReq.assetPath  );
                                }
                                else
                                {
                                    //NOTE: need to be able to load all variations within a pool. First add the given component to the pool, then the other variations.
                                    //      If any give a -ve path they are suppressed. 

                                    //find all the files that this context points towards...
                                    List<UnityEngine.Object> variationObj = new List<UnityEngine.Object>();
                                    List<string> variationPaths = new List<string>();
                                    for( int v=0; v<10; v++ ) //Valid that there can only be 10 variations to assets - see TrackSystemHelper
                                    {
                                        string variationPath;
                                        TrackSystemHelper.SetAssetPathVariation( assReq.assetPath, v, out variationPath );
                                        if( ResMan.Instance.HasFile( theme, variationPath ) )
                                        {
                                            variationObj.Add( ResMan.Instance.LoadObjectWithTheme<UnityEngine.Object>( theme, variationPath ) );
                                            variationPaths.Add( variationPath );
                                        }
                                    }
                                    //Add them to the pool
                                    factory = new TrackAssetFactory( variationObj.ToArray() );
                                    pool = group.AddAssetPool( factory, assReq.assetPath );
                                    for( int v=0; v<variationPaths.Count; v++ )
                                    {
                                        if( variationPaths[v] != assReq.assetPath )
                                        {
                                            group.AddAssetPoolMap( assReq.assetPath, variationPaths[v] );
                                        }
                                    } 
                                }
                            }
                            pool.targetInstanceCount = Mathf.Max( pool.targetInstanceCount, assReq.maxInstances * pAssetPoolMultiplier );
                            break;
                        }
                    }

                    if( pOnProgressReport != null )
                    {
                        pOnProgressReport( ((job + tProgress + aProgress/themedLayerMatrices.Count)/2f) );
                    }

                    if( pYieldTimer.ShouldYield() )
                    {
                        sw.Stop();
                        yield return null;
                        pYieldTimer.ResumedFromYield();
                        sw.Start();
                    }
                }

            } //Active themes
        }
        job++;
        
        sw.Reset();
        sw.Start();
        //-------------------------- OBJECT POOLS
        if( layerObjectPools == null )
        { 
            layerObjectPools = new GameObject("Layer Object Pools"). AddComponent<ObjectPoolGroup>();
            layerObjectPools.transform.parent = transform;
            layerObjectPools.gameObject.SetActive( false );
        }
        else
        {
            layerObjectPools.ResetAllTargetInstances();
        }

        //Go through all load themes that share the combined object pool
        { 
            float eProgress=0;
            for( int t=0; t<pActiveThemes.Count; t++ )
            {
                eProgress = (float)t/themedLayerMatrices.Count;

                Context themeContext = pActiveThemes[t];
                ThemedLayerMatrices themeMatrices;
                if( !themedLayerMatrices.TryGetValue( themeContext, out themeMatrices ) )
                {
                    continue;
                } 

                //NOTE ALWAYS HAVE TO REINIT EQUIREMENTS/ASSET POOL GROUPS
                List<TrackLayerMatrix> matrices = new List<TrackLayerMatrix>();
                if( laneItemMatrix != null )
                {
                    matrices.Add( laneItemMatrix );
                }
                if( boostLayerMatrix != null )
                {
                    matrices.Add( boostLayerMatrix );
                }
                if( themeMatrices.baseMesh != null )
                {
                    matrices.Add( themeMatrices.baseMesh );
                }
                if( themeMatrices.decorations != null )
                {
                    matrices.Add( themeMatrices.decorations );
                }

                //Collection up the number of prefabs in the matrices used by this theme
                Dictionary<System.Type, TypeRequirement> assetReqs = TrackLayerMatrix.CombineTypeRequirements( matrices );

                int tPos=0;
                float tProgress = 0;
                foreach( var pair in assetReqs )
                {               
                    tPos++;
                    tProgress = (float)tPos/assetReqs.Count;

                    TypeRequirement req = pair.Value;

                    AssetPool pool;
                    if( !layerObjectPools.TryGetAssetPool( req.type, out pool ) )
                    {
                        Component referenceObj = new GameObject(req.type.ToString() ).AddComponent( req.type );
                        pool = layerObjectPools.AddAssetPool( pair.Key, referenceObj );
                        referenceObj.transform.parent = pool.parentTransform; //Parent children object type for a cleaner inspector heirachy.

                        pool.parentTransform.gameObject.SetActive( false );
                    }
                    pool.targetInstanceCount = Mathf.Max( pool.targetInstanceCount, req.maxInstances * pObjectPoolMultiplier );

                    if( pOnProgressReport != null )
                    {
                        pOnProgressReport( ( job + eProgress + tProgress/themedLayerMatrices.Count)/2f );
                    }

                    if( pYieldTimer.ShouldYield() )
                    {
                        sw.Stop();
                        yield return null;
                        pYieldTimer.ResumedFromYield();
                        sw.Start();
                    }
                }
            }
        }
    }
    public IEnumerator InitialisePoolObjects( Vector3 pPresentPosition, bool pPresentAllToCamera, YieldTimer pTimer, Action<float> pOnProgressReport = null )
    {
        //Async manipulations
        int eCount = 0;
        int eMax = layerAssetPools.themedPoolCount;
        var themeE =  layerAssetPools.GetThemedPoolEnumerator();

        List<AssetToken> preloadedInstances = new List<AssetToken>();
        var themePoolGroups = layerAssetPools.GetThemedPoolGroups().OrderByDescending( d=>d.GetUniquePoolsCount() ).ToArray();
        for( int g = 0; g < themePoolGroups.Length; g++ )
        {
            Stopwatch sw = new Stopwatch();
            Stopwatch swOverall = new Stopwatch();
            swOverall.Start();
            sw.Start();

            TrackAssetPoolGroup assPoolGroup = themePoolGroups[g];
            int assPoolCounter = 0;
            int assPoolSize = assPoolGroup.GetUniquePoolsCount();

            var poolE = assPoolGroup.GetUniquePoolsEnumerator();
            while( poolE.MoveNext() )
            {   
                List<ILoadPresentMessages> messageReceivers = new List<ILoadPresentMessages>();
                preloadedInstances.Clear();
                var kv = poolE.Current;
                AssetPool pool = kv.Value;

                //Instantiate free objects
                List<GameObject> objects = new List<GameObject>();
                while( pool.freeInstances > 0 )
                {
                    //Always go through method for testing - API components remain public - so may be able to hook into them in other ways?
                    AssetToken token = pool.Take();
                    preloadedInstances.Add( token );

                    token.assetTransform.parent = null;
                    token.assetGameObject.SetActive( true );

                    objects.Add( token.assetGameObject );
                }
               
                //Rather than calling a method and waiting until the next frame, set the position of all
                //gameobjects and call the interface methods all straight away
                for( int i = 0; i < objects.Count; i++ )
                {
                    GameObject go = objects[i];
                    go.transform.position = pPresentPosition;
                    var goReceivers = go.GetInterfacesInChildren<ILoadPresentMessages>( true );
                    for( int gc = 0; gc < goReceivers.Length; gc++ )
                    {
                        goReceivers[gc].OnWillPresentForLoad();
                    }
                    messageReceivers.AddRange( goReceivers );
                }

                if( pOnProgressReport != null )
                {
                    pOnProgressReport( (eCount + ((float)++assPoolCounter/assPoolSize))/eMax );
                }


                //To avoid having the camera time out whilst presenting a new set of objects, every single one needs to render
                //in its own frame by default. But in AssetBundle builds, we can change this behaviour
                //There is a potential performance boost here - because we re-instantiate and destroy all these objects in a single go, with no yield, 
                //     and while the frame rate is dropped low, We'll only be onscreen for a single frame's worth of (low) time.
                //     We can push other objects off the camera so that they aren't visable but are still fully rendered  - ie. Not Dynamically batched out.
                //    But in a scene with many vertices (expected when we include FB logos in crowds mode), this might still cause a problem.
                //    For now, we can set pPresentAllToCamera to true in order to check on timeouts from huge new object displays
                if( pPresentAllToCamera || pTimer.ShouldYield())
                {
                    int frameStart = Time.frameCount;

                    sw.Stop();
                    yield return 0;
                    pTimer.ResumedFromYield();
                    sw.Start();
                    if( frameStart == Time.frameCount )
                    {
                        DebugUtil.LogError( "Expected to have displayed elements for a frame.", null );
                    }
                }

                //Message for recievers.
                messageReceivers.ForEach( ( ILoadPresentMessages i ) => { i.OnDidPresentForLoad(); } );

                for( int i=0; i<preloadedInstances.Count; i++ )
                {
                    AssetToken token = preloadedInstances[i];
                    token.assetGameObject.SetActive(false);
                    token.Return();
                }
            }
            
            //Reset the meta tracking for how much of this pool got used
            assPoolGroup.ResetHighWatermarkUsage();

            if (pOnProgressReport != null)
            {
                pOnProgressReport((++eCount) / (float)eMax);
            }
        }
    }

    public void DestroyAllPools()
    {
        if( layerAssetPools )
        {      
            DestroyImmediate( layerAssetPools.gameObject );
            layerAssetPools = null;
        }
        
        loadedAssetThemes = null;
        if( layerObjectPools )
        {
            DestroyImmediate( layerObjectPools.gameObject );
            layerObjectPools = null;
        }
    }
    public IEnumerator UpdatePoolActualInstanceCounts( TrackAssetPoolGroup.UpdateType pUpdateTypeX, YieldTimer pTimer, Action<float> pOnProgressReport = null )
    {
        //This is the big one - the object pool / asset pool needs to catch up. 

        //20% // 80%

        var e = layerObjectPools.UpdateInstanceCounts( pTimer, ( float localProgress ) => { if( pOnProgressReport != null ) pOnProgressReport( localProgress * 0.2f ); } );
        while( e.MoveNext() )
        {
            if( pTimer.ShouldYield() )
            {
                yield return new WaitForSeconds( 0 );
                pTimer.ResumedFromYield();
            }
        }

        var ee = layerAssetPools.UpdatePoolInstanceCounts( pUpdateTypeX, pTimer, ( float localProgress ) => { if( pOnProgressReport != null ) pOnProgressReport( 0.2f + ( localProgress * 0.8f ) ); } );
        while( ee.MoveNext() )
        {
            
            if( pTimer.ShouldYield() )
            {
                yield return new WaitForSeconds( 0 );
                pTimer.ResumedFromYield();                
            }
        }
    }

    public IEnumerator BuildTrackPools( YieldTimer pTimer, Action<float> pOnProgressReport = null )
    {
        data.RunValidation();

        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        TrackSet set = data.trackSet;

        //Need to get the report traction right - only deal with used pools
        int totalPools = 0;
        for( int i = 0; i < set.entries.Count; i++ )
        {
            TrackPrefabInfo info = set.entries[i];
            if( info.instances == 0 )
            {
                continue;
            }
            totalPools++;
        }

        int poolCount = 0;
        for( int i = 0; i < set.entries.Count; i++ )
        {
            TrackPrefabInfo info = set.entries[i];
            if( info.instances == 0 )
            {
                continue;
            }

            TrackNodePool pool = new GameObject( "TrackPool: " + ResourceMan.ResMan.PrettyAssetName( info.trackPrefabPath ) ).AddComponent<TrackNodePool>();
            pool.Initialise( this, info );
            pool.transform.parent = trackPoolsGroup;

            trackPools.Add(pool);
            var poolE = (pOnProgressReport == null) ? pool.WarmPools(pTimer) : pool.WarmPools( pTimer, ( float poolProg ) => { pOnProgressReport( ( poolCount + poolProg ) / totalPools ); } );
            while( poolE.MoveNext() )
            {
                if( pTimer.ShouldYield() )
                {
                    yield return new WaitForSeconds( 0 );
                    pTimer.ResumedFromYield();
                }
            }
            poolCount++;
        }

        ConstructTrackPoolMaps();
    }
    public void DestroyTrackPool()
    {
        DestroyImmediate( trackPoolsGroup.gameObject );
        trackPools.Clear();
        trackPoolsDict = null;
    }

    //Only have pre warmed track instances after the pool group is initialised
    void ConstructTrackPoolMaps()
    {
        trackPoolsDict = new Dictionary<string, TrackNodePool>( trackPools.Count );
        for( int i=0; i < trackPools.Count; i++ )
        {
            trackPoolsDict.Add( trackPools[i].trackPrefabInfo.trackPrefabPath, trackPools[i] );
        }
    }
}
