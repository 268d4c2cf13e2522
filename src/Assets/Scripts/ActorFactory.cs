/*
 * Turns named timeline events into actors: OnEnable subscribes one handler per event name with
 * EventManager, and OnDisable removes the same pairs. Each handler builds its actor from a prefab,
 * or as a component on the main camera or on this object, registers it in ActorPool, applies
 * ColorScheme values, and then reports the event done through e.parentEpisode.OnEventComplete.
 * Positions come from the main camera's transform or from actors already in the pool. For the
 * parameter "immediately" or "now" the actor is made at once. Otherwise a new thread hands the
 * creation to the Dispatcher added in Awake, and the event is reported complete without waiting
 * for it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Threading;
using GoogleARCore;

/// <summary>
///  Factory class containing logic for spawning all the actors in the project
///  Assumes that the scene is aligned with the y-axis pointing upwards.
/// </summary>

public class ActorFactory : Singleton<ActorFactory>
{

	/// <summary>
	/// Created in Awake; every deferred creation path passes its lambda to this component's Invoke.
	/// </summary>
	protected Dispatcher mDispatcher;

  //Assets to import everything.
  public ColorScheme colorScheme;
  /// <summary>
  /// Prefabs cloned by the Create handlers; each must be set before its event fires. The Blob,
  /// FirstGenStar and SecondGenStar clones are cast to those types when they are colored.
  /// </summary>
  public Actor blobPrefab;
  public Actor firstGenStarPrefab;
  public Actor secondGenStarPrefab;
  public Actor supernovaPrefab;
  public Actor nebulaPrefab;
  public Actor solarSystemPrefab;


  protected ActorFactory ()
	{
	}
	
	private void Awake()
	{
		mDispatcher = gameObject.AddComponent<Dispatcher>();
	}
  
  /// <summary>
  /// Each event name is bound to one handler, and the names must match those in OnDisable exactly
  /// or the listener stays registered. "CreateSupernova" is handled by CreateStars.
  /// </summary>
  void OnEnable() {


      EventManager.StartListening("CreateBlob", CreateBlob);
      EventManager.StartListening("CreateFirstGenStar", CreateFirstGenStar);
      EventManager.StartListening("SpawnFirstGenStars", SpawnFirstGenStars);
      EventManager.StartListening("CreateSecondGenStar", CreateSecondGenStar);
      EventManager.StartListening("CreateSupernova", CreateStars);
      EventManager.StartListening("CreateNebula", CreateNebula);
      EventManager.StartListening("PlaceFirstGenStar", PlaceFirstGenStar);
      EventManager.StartListening("CreateSolarSystem", CreateSolarSystem);
      EventManager.StartListening("CreateMLTracker", CreateMLActor);
      EventManager.StartListening("CreateARFeed", CreateARFeedActor);


	  EventManager.StartListening("CreateElementaryParticle", CreateElementaryParticle);
      EventManager.StartListening("CreateBlackWhiteEffect", CreateBlackWhiteEffect);
      EventManager.StartListening("CreateHapticEffect", CreateHapticEffect);
      EventManager.StartListening("CreateBloomEffect", CreateBloomActor);

      EventManager.StartListening("CreateChildrenOfStars",CreateStarChild);

      EventManager.StartListening("DestroyActorByName", DestroyActorByName);




  }

  /// <summary>
  /// Unsubscribes the same name and handler pairs, so a disabled factory no longer receives these
  /// events.
  /// </summary>
  void OnDisable() {
      EventManager.StopListening("CreateBlob", CreateBlob);
      EventManager.StopListening("CreateFirstGenStar", CreateFirstGenStar);
      EventManager.StopListening("SpawnFirstGenStars", SpawnFirstGenStars);
      EventManager.StopListening("CreateSecondGenStar", CreateSecondGenStar);
      EventManager.StopListening("CreateSupernova", CreateStars);
      EventManager.StopListening("CreateNebula", CreateNebula);
      EventManager.StopListening("PlaceFirstGenStar", PlaceFirstGenStar);
      EventManager.StopListening("CreateSolarSystem", CreateSolarSystem);
      EventManager.StopListening("CreateMLTracker", CreateMLActor);
      EventManager.StopListening("CreateARFeed", CreateARFeedActor);


	  EventManager.StopListening("CreateElementaryParticle", CreateElementaryParticle);
      EventManager.StopListening("CreateBlackWhiteEffect", CreateBlackWhiteEffect);
      EventManager.StopListening("CreateHapticEffect", CreateHapticEffect);
      EventManager.StopListening("CreateBloomEffect", CreateBloomActor);
      EventManager.StopListening("CreateChildrenOfStars",CreateStarChild);

      EventManager.StopListening("DestroyActorByName", DestroyActorByName);



  }


      // Update is called once per frame
  void Update()
  {

  }

  /// <summary>
  /// parameters is the actor name handed to ActorPool.DestroyActor, which logs and does nothing if
  /// the actor is missing or refuses destruction. Unlike most handlers here, this one accepts a
  /// null e.
  /// </summary>
  public void DestroyActorByName(string parameters, TimeLineEventData e) {

    Debug.Log("Removing: " + parameters);
     
     
    ActorPool.DestroyActor(parameters);
     
    if (e != null) {
      e.parentEpisode.OnEventComplete(e.uid);
    }
    
  }

  /// <summary>
  /// Copies three glow, three body and three specular colors into the blob's arrays. The actor must
  /// be a Blob: a failed cast gives null, and the first assignment then throws.
  /// </summary>
  void updateBlobColorSetting(Actor actor) {

        Blob blob = actor as Blob;

        blob.glowColor[0] = colorScheme.glowColor0;
        blob.glowColor[1] = colorScheme.glowColor1;
        blob.glowColor[2] = colorScheme.glowColor2;

        blob.blobColor[0] = colorScheme.blobColor0;
        blob.blobColor[1] = colorScheme.blobColor1;
        blob.blobColor[2] = colorScheme.blobColor2;

        blob.specColor[0] = colorScheme.specColor0;
        blob.specColor[1] = colorScheme.specColor1;
        blob.specColor[2] = colorScheme.specColor2;

  }

  //Create blob
  public void CreateBlob(string parameters, TimeLineEventData e) {
      
      Debug.Log("Creating blob");
      // Lowercasing lets "Now" or "IMMEDIATELY" match the check below; a null parameters string
      // would throw here.
      parameters = parameters.ToLower();
      
      
      if (parameters == "immediately" || parameters == "now") {
        
        Actor blob = GameObject.Instantiate(blobPrefab, Vector3.zero, Quaternion.identity);
        ActorPool.AddActor(blob);

        updateBlobColorSetting(blob);

        blob.gameObject.name = "Blob";

      }  
      else { 
        // Any other parameter, including an empty one, takes the deferred path. The thread does
        // nothing itself except hand instantiateBlob's lambda to mDispatcher.
        Thread t = new Thread (() => {
          instantiateBlob();
        });

        t.Start();
      } 

      // Reached on both paths, so in the deferred case the episode hears of completion before the
      // blob exists. e must not be null here.
      e.parentEpisode.OnEventComplete(e.uid);
    
     
  }

  void instantiateBlob() {

    // Runs the same steps as the immediate branch of CreateBlob, inside the lambda given to
    // mDispatcher.
    mDispatcher.Invoke(() => 
    {
      //Code that must execute on main thread
      Actor blob = GameObject.Instantiate(blobPrefab, Vector3.zero, Quaternion.identity);
      ActorPool.AddActor(blob);

      updateBlobColorSetting(blob);
           
      blob.gameObject.name = "Blob";

    });

  }

 /// <summary>
 /// Sets both life gradients and then applies them, so the gradients must be assigned before
 /// ApplyInitialColor runs.
 /// </summary>
 void SetFirstGenColor(Actor actor) {

      FirstGenStar firstGenStar = actor as FirstGenStar;

      firstGenStar.lifeGradient1 = colorScheme.starInsideColor;
      firstGenStar.lifeGradient2 = colorScheme.starOutsideColor;

      firstGenStar.ApplyInitialColor();

 }

  public void SpawnFirstGenStars(string parameters, TimeLineEventData e) {

      Debug.Log("Spawning first-gen stars");

      Transform cameraTransform = Camera.main.transform;

      // Stars sit 1.2 units along the camera's full forward vector, so a tilted camera raises or
      // lowers the whole row.
      Vector3 center = cameraTransform.position + 1.2f * cameraTransform.forward;
      //We create two furthur ahead of the star to the left and right
      for (int i = 0; i < 3; i++)
      {
        // Offsets follow 2.6 * (index - 1.5). For i = 0 the index is 1.5, so the offset is 0 and
        // the star sits at the center. For i = 1 the offset is -1.3, which puts the star 1.3 units
        // left. For i = 2 it is +1.3, which puts it 1.3 units right. The i = 0 star is named
        // FirstGenStar0, the name CreateStars looks up.
        float index = i > 0? i: 1.5f;

        Vector3 pos = center + 2.6f * (index - 1.5f) * cameraTransform.right;

        Actor firstGenStar = GameObject.Instantiate(firstGenStarPrefab, pos, Quaternion.identity);

        ActorPool.AddActor(firstGenStar);

        SetFirstGenColor(firstGenStar);

        firstGenStar.gameObject.name = "FirstGenStar" + i;
      }
      

      e.parentEpisode.OnEventComplete(e.uid);

  }
 
 /// <summary>
 /// Sets the gradient pair and the initial and end inner and outer colors; the actor must be a
 /// SecondGenStar.
 /// </summary>
 void SetSecondGenColor(Actor actor) {
      SecondGenStar secondGenStar = actor as SecondGenStar;

      secondGenStar.starColor1 = colorScheme.secondGenColorInside;
      secondGenStar.starColor2 = colorScheme.secondGenColorOutside;

      secondGenStar.initInnerColor = colorScheme.secondGenInitInnerColor;
      secondGenStar.initOuterColor = colorScheme.secondGenInitOuterColor;
      secondGenStar.endInnerColor = colorScheme.secondGenEndInnerColor;
      secondGenStar.endOuterColor = colorScheme.secondGenEndOuterColor;
 }  
 
  void CreateSecondGenStar(string parameters, TimeLineEventData e) {

    Debug.Log("Creating second-gen stars");

   
    parameters = parameters.ToLower();

    Transform cameraTransform = Camera.main.transform;
    Vector3 camToStarDir = cameraTransform.forward;
    // Forward is flattened to the horizontal plane before normalizing, so the star stays level
    // with the camera, 0.6 units ahead. If the camera looks straight down, forw is zero,
    // Vector3.Normalize returns zero, and the star lands on the camera.
    Vector3 forw = new Vector3(camToStarDir.x, 0f, camToStarDir.z);
    Vector3 starPos = cameraTransform.position + 0.6f * Vector3.Normalize(forw);

    
    if (parameters == "immediately" || parameters == "now") {
      Actor secondGenStar = GameObject.Instantiate(secondGenStarPrefab, starPos, Quaternion.identity);
        
      ActorPool.AddActor(secondGenStar);
      SetSecondGenColor(secondGenStar);

      secondGenStar.gameObject.name = "SecondGenStar" ;
    }
    else 
    {
      Thread t = new Thread (() => {
        // starPos is computed on the calling thread before the new thread starts, so the deferred
        // star uses the camera pose at event time.
        instantiateSecondGenStar(starPos);
      });

      t.Start();
    }

    e.parentEpisode.OnEventComplete(e.uid);
    
     
  }

  /// <summary>
  /// Deferred counterpart of the immediate branch above: it names the star before coloring it, and
  /// both steps run inside the dispatched lambda.
  /// </summary>
  void instantiateSecondGenStar(Vector3 pos) {
    mDispatcher.Invoke(() => 
    {
      //Code that must execute on main thread
      Actor secondGenStar = GameObject.Instantiate(secondGenStarPrefab, pos, Quaternion.identity);
        
      ActorPool.AddActor(secondGenStar);

      secondGenStar.gameObject.name = "SecondGenStar" ;

      SetSecondGenColor(secondGenStar);
    });

   }

 public void PlaceFirstGenStar(string parameters, TimeLineEventData e) {

      // parameters must be an integer string, because int.Parse throws otherwise; a value of 0 or
      // less spawns no stars.
      int numStars = int.Parse(parameters);

      Transform cameraTransform = Camera.main.transform;
      Vector3 camToStarDir = cameraTransform.forward;
      Vector3 camRight = cameraTransform.right;
      // Both axes are flattened and normalized, so every placement below ignores camera pitch.
      Vector3 forw = Vector3.Normalize(new Vector3(camToStarDir.x, 0f, camToStarDir.z));
      Vector3 right = Vector3.Normalize(new Vector3(camRight.x, 0f, camRight.z));
      Vector3 center = cameraTransform.position + 1.2f * forw;

      for (int i = 0; i < numStars; i++) {
        Vector3 pos;

        if (i == 0) {
            pos = center;
        }
        else if (i == 1){
            // The second star goes 1.2 units right, 0.6 units beyond the center (1.8 ahead of the
            // camera) and 0.3 units up.
            pos = center + 1.2f * right + 0.6f * forw + 0.3f * Vector3.up;
        }
        else {
            // Random.value lies in [0,1], so the angle ranges from 0.3π/1.8 = 30° to 0.6π/1.8 =
            // 60°.
            float radAngle = (0.3f + 0.3f * UnityEngine.Random.value) * Mathf.PI / 1.8f;
            float cosA = Mathf.Sin(radAngle); // fliping the sin and cos renders them in the opposite directions
            float sinA = Mathf.Cos(radAngle);

            float offsetY = -0.2f + 0.4f * UnityEngine.Random.value;
            float offsetRad = 1.8f + 0.8f * UnityEngine.Random.value;
            // Both weighted axes are subtracted, so stars from index 2 on land behind the camera
            // and to its left, scaled by 1.8 to 2.6, with a height offset of -0.2 to 0.2. At 30°,
            // for example, right is weighted sin = 0.5 and forward cos ≈ 0.866.
            pos = cameraTransform.position - offsetRad * (cosA * right + sinA* forw) + offsetY * Vector3.up;
        }

        Actor firstGenStar = GameObject.Instantiate(firstGenStarPrefab, pos, Quaternion.identity);
        (firstGenStar as FirstGenStar).SetFullSize();

        ActorPool.AddActor(firstGenStar);
          
        SetFirstGenColor(firstGenStar);

        firstGenStar.gameObject.name = "FirstGenStar" + i;
      }
     
      e.parentEpisode.OnEventComplete(e.uid);
  }


  public void CreateFirstGenStar(string parameters, TimeLineEventData e) {
      
      Debug.Log("Creating first-gen stars");

      parameters = parameters.ToLower();


      Transform cameraTransform = Camera.main.transform;
      
      // Uses the unflattened forward vector, unlike PlaceFirstGenStar. The star is always named
      // FirstGenStar0, the name CreateStars looks for.
      Vector3 starPos = cameraTransform.position + 1.2f * cameraTransform.forward;

      if (parameters == "immediately" || parameters == "now") {
        Actor firstGenStar = GameObject.Instantiate(firstGenStarPrefab, starPos, Quaternion.identity);
        
        ActorPool.AddActor(firstGenStar);

        firstGenStar.gameObject.name = "FirstGenStar0";

        SetFirstGenColor(firstGenStar);

      }
      else {
        Thread t = new Thread (() => {
          // The deferred star gets index 0 and a waitingTime of 3. The immediate branch leaves
          // waitingTime as the prefab sets it.
          instantiateFirstGenStar(starPos, 0, 3f);
        });

        t.Start();
      }

      e.parentEpisode.OnEventComplete(e.uid);


  }

  /// <summary>
  /// Public form of the deferred path; delayTime is written to FirstGenStar.waitingTime before the
  /// star is registered.
  /// </summary>
  public void instantiateFirstGenStar(Vector3 pos, int index, float delayTime) {
    mDispatcher.Invoke(() => 
    {
      Actor firstGenStar = GameObject.Instantiate(firstGenStarPrefab, pos, Quaternion.identity);

      (firstGenStar as FirstGenStar).waitingTime = delayTime;

      ActorPool.AddActor(firstGenStar);

      firstGenStar.gameObject.name = "FirstGenStar" + index;

      SetFirstGenColor(firstGenStar);
    });
  }

  /// <summary>
  /// Runs the immediate-path steps directly, with no timeline event to complete.
  /// </summary>
  public void spawnFirstGenStar (Vector3 pos, int index){

    Actor firstGenStar = GameObject.Instantiate(firstGenStarPrefab, pos, Quaternion.identity);

    ActorPool.AddActor(firstGenStar);

    firstGenStar.gameObject.name = "FirstGenStar" + index;

    SetFirstGenColor(firstGenStar);
   }

  //Create black and white effect
  public void CreateBlackWhiteEffect(string parameters, TimeLineEventData e) {
      
      Debug.Log("Creating black&white effect");
     
     // A null result means no Blackwhite is pooled yet, so repeated events add no second instance
     // while the first stays in the pool. On that first call the lookup also logs a warning.
     if (ActorPool.FindActor<Blackwhite>() == null) {
       Blackwhite blackwhite = Camera.main.gameObject.AddComponent(typeof(Blackwhite)) as Blackwhite;
       ActorPool.AddActor(blackwhite);
     }

      e.parentEpisode.OnEventComplete(e.uid);
     
  }

  //Create haptic effect
  public void CreateHapticEffect(string parameters, TimeLineEventData e) {
      
      Debug.Log("Creating haptic effect");
      
     if (ActorPool.FindActor<Haptic>() == null) {
       // Added to this factory's own GameObject rather than to the camera.
       Haptic haptic = gameObject.AddComponent(typeof(Haptic)) as Haptic;
       ActorPool.AddActor(haptic);
     }

      e.parentEpisode.OnEventComplete(e.uid);
     
  }


  //Create supernova
  public void CreateStars(string parameters, TimeLineEventData e) {
      Debug.Log("Creating supernova");
      parameters = parameters.ToLower();

      // Requires a pooled actor named FirstGenStar0; otherwise FindActor returns null and
      // GetPosition throws. The position is read before branching, so a deferred supernova appears
      // where that star was at event time.
      Vector3 position = ActorPool.FindActor("FirstGenStar0").GetPosition();
      
      
      if (parameters == "immediately" || parameters == "now") {
        
        Actor supernova = GameObject.Instantiate(supernovaPrefab, position, Quaternion.identity);
        ActorPool.AddActor(supernova);

        supernova.gameObject.name = "Supernova";

      }  
      else { 
        Thread t = new Thread (() => {
          instantiateSupernova(position);
        });

        t.Start();
      }
      
      e.parentEpisode.OnEventComplete(e.uid);
     
  }

  void instantiateSupernova(Vector3 position){

    mDispatcher.Invoke(() => 
    {
      Actor supernova = GameObject.Instantiate(supernovaPrefab, position, Quaternion.identity);
        
      ActorPool.AddActor(supernova);

      supernova.gameObject.name = "Supernova";

    });
  }

  /// <summary>
  /// Immediate creation without a timeline event, matching CreateStars' immediate branch.
  /// </summary>
  public void spawnSupernova(Vector3 position){
    Actor supernova = GameObject.Instantiate(supernovaPrefab, position, Quaternion.identity);
      
    ActorPool.AddActor(supernova);

    supernova.gameObject.name = "Supernova";
   }
  
  
  //Create nebula
  public void CreateNebula(string parameters, TimeLineEventData e) {
      Debug.Log("Creating nebula");
      parameters = parameters.ToLower();

      Transform cameraTransform = Camera.main.transform;
      Vector3 camToStarDir = cameraTransform.forward;
      Vector3 forw = Vector3.Normalize(new Vector3(camToStarDir.x, 0f, camToStarDir.z));
      // The nebula uses the flattened forward vector, so it sits 1.2 units ahead at camera height.
      Vector3 position = cameraTransform.position + 1.2f * forw;

      
      if (parameters == "immediately" || parameters == "now") {
        
        Actor nebula = GameObject.Instantiate(nebulaPrefab, position, Quaternion.identity);
        ActorPool.AddActor(nebula);

        nebula.gameObject.name = "Nebula";

      }  
      else { 
        Thread t = new Thread (() => {
          instantiateNebula(position);
        });

        t.Start();
      }

      e.parentEpisode.OnEventComplete(e.uid);
     
  }

 void instantiateNebula(Vector3 position){

    mDispatcher.Invoke(() => 
    {
      Actor nebula = GameObject.Instantiate(nebulaPrefab, position, Quaternion.identity);
        
      ActorPool.AddActor(nebula);

      nebula.gameObject.name = "Nebula";
    });
  }

  /// <summary>
  /// Always defers through a thread and the dispatcher, unlike spawnSupernova and
  /// spawnFirstGenStar, which create their actors at once.
  /// </summary>
  public void spawnNebula (Vector3 position){
    Thread t = new Thread (() => {
          instantiateNebula(position);
        });
    t.Start();
  }

  public void CreateStarChild(string parameters, TimeLineEventData e){
    
    Debug.Log("Creating Children of Stars");

    // There is no pooled-instance check, so each call adds another StarChild to the camera.
    StarChild starChild = Camera.main.gameObject.AddComponent(typeof(StarChild)) as StarChild;
    ActorPool.AddActor(starChild);

    // Compared without lowercasing, so only the exact text "autoStart" enables the effect at "0.1"
    // and starts it.
    if (parameters == "autoStart") {
      starChild.EnableEffect("0.1", null);
      starChild.AutoStart();
    }

      if (e != null) {
        e.parentEpisode.OnEventComplete(e.uid);
      }
  }

  
  //Create the Elementary Particle actor

  public void CreateElementaryParticle(string parameters, TimeLineEventData e) {
      
      Debug.Log("Creating Elementary Particle actor");

      // Added on every call, without the one-instance guard the other camera effects use.
      ElementaryParticle elementaryParticle = Camera.main.gameObject.AddComponent(typeof(ElementaryParticle)) as ElementaryParticle;

      //load color scheme

      Vector4[] diffCol = new Vector4[5];
      Vector4[] specCol = new Vector4[5];
      
      // Assigning a Vector3 into the Vector4 array uses Unity's implicit conversion, which sets w
      // to 0. Slots 0 to 2 hold the three quarks, slot 3 the proton and slot 4 the neutron, with
      // centers in _diffCol and edges in _specCol.
      diffCol[0] = new Vector3(colorScheme.quarkColorCenter0.r, colorScheme.quarkColorCenter0.g, colorScheme.quarkColorCenter0.b);
      diffCol[1] = new Vector3(colorScheme.quarkColorCenter1.r, colorScheme.quarkColorCenter1.g, colorScheme.quarkColorCenter1.b);
      diffCol[2] = new Vector3(colorScheme.quarkColorCenter2.r, colorScheme.quarkColorCenter2.g, colorScheme.quarkColorCenter2.b);
      diffCol[3] = new Vector3(colorScheme.protonColorCenter.r, colorScheme.protonColorCenter.g, colorScheme.protonColorCenter.b);
      diffCol[4] = new Vector3(colorScheme.neutronColorCenter.r, colorScheme.neutronColorCenter.g, colorScheme.neutronColorCenter.b);

      specCol[0] = new Vector3(colorScheme.quarkColorEdge0.r, colorScheme.quarkColorEdge0.g, colorScheme.quarkColorEdge0.b);
      specCol[1] = new Vector3(colorScheme.quarkColorEdge1.r, colorScheme.quarkColorEdge1.g, colorScheme.quarkColorEdge1.b);
      specCol[2] = new Vector3(colorScheme.quarkColorEdge2.r, colorScheme.quarkColorEdge2.g, colorScheme.quarkColorEdge2.b);
      specCol[3] = new Vector3(colorScheme.protonColorEdge.r, colorScheme.protonColorEdge.g, colorScheme.protonColorEdge.b);
      specCol[4] = new Vector3(colorScheme.neutronColorEdge.r, colorScheme.neutronColorEdge.g, colorScheme.neutronColorEdge.b);

      //set up global shader constant
      Shader.SetGlobalVectorArray("_diffCol", diffCol);
      // Set globally rather than on one material, so every shader that reads _diffCol or _specCol
      // sees the same five colors.
      Shader.SetGlobalVectorArray("_specCol", specCol);

      //set up local constant
      elementaryParticle.backgroundGradient = colorScheme.backgroundGradient;
      // Assets are loaded by Resources path, and Resources.Load returns null for a missing asset.
      // A missing particle or atom material would make the SetColor calls below throw.
      elementaryParticle.mNucleiShader = Resources.Load<ComputeShader>("AndroidCompute/nucleiReact");
      elementaryParticle.mQuarkShader = Resources.Load<ComputeShader>("AndroidCompute/quarkReactSameTime");
      elementaryParticle.mAtomShader = Resources.Load<ComputeShader>("AndroidCompute/atomReactSameTime");
      elementaryParticle.mLoopShader = Resources.Load<ComputeShader>("AndroidCompute/particleReact");
      elementaryParticle.mFuseShader = Resources.Load<ComputeShader>("AndroidCompute/fuseReact");
      elementaryParticle.mNucleiSpawnShader = Resources.Load<ComputeShader>("AndroidCompute/nucleiSpawn");
      elementaryParticle.mNucleiCleanShader = Resources.Load<ComputeShader>("AndroidCompute/nucleiClean");
      elementaryParticle.mAtomGenShader = Resources.Load<ComputeShader>("AndroidCompute/atomGen");
      elementaryParticle.mAtomCopyShader = Resources.Load<ComputeShader>("AndroidCompute/atomCopy");
      elementaryParticle.mNucleiAxisShader = Resources.Load<ComputeShader>("AndroidCompute/axisCopy");
      elementaryParticle.mNucleiRotateShader = Resources.Load<ComputeShader>("AndroidCompute/nucleiRotate");
      elementaryParticle.mParticleMat = Resources.Load<Material>("Material/ParticleAndroid");
      elementaryParticle.mSphereMat = Resources.Load<Material>("Material/FoundationParticleAndroid");
      elementaryParticle.mCrossFadeMat = Resources.Load<Material>("Material/CrossFadeParticleAndroid");
      elementaryParticle.mAtomMat = Resources.Load<Material>("MaterialAndroid/ElectronMeshAndroid");
      
      //set up mat properties
      elementaryParticle.mParticleMat.SetColor("_color", colorScheme.photonColor);
      elementaryParticle.mParticleMat.SetColor("_electronCol", colorScheme.electronColor);
      elementaryParticle.mAtomMat.SetColor("_starColor", colorScheme.atomColorCenter);
      elementaryParticle.mAtomMat.SetColor("_coreColor", colorScheme.atomColorEdge);

      // Registered only after every field and material property has been set.
      ActorPool.AddActor(elementaryParticle);
      e.parentEpisode.OnEventComplete(e.uid);
  }



 public void CreateSolarSystem(string parameters, TimeLineEventData e) {

     
      Debug.Log("Creating solar system");

      parameters = parameters.ToLower();


      Transform cameraTransform = Camera.main.transform;


      Vector3 position = cameraTransform.position;

      // Centers on the first pooled SecondGenStar if there is one, else on the camera itself; when
      // none exists, the lookup logs a warning.
      Actor ss = ActorPool.FindActor<SecondGenStar>();
      if (ss != null) {
       position = ss.GetPosition();
      }

      // Only the camera's yaw is kept, so the solar system stays level while facing the camera's
      // heading.
      Quaternion quat = Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0);

      
      if (parameters == "immediately" || parameters == "now") {
        
        Actor solarsystem = GameObject.Instantiate(solarSystemPrefab, position, quat);
        ActorPool.AddActor(solarsystem);

        solarsystem.gameObject.name = "SolarSystem";

      }  
      else { 
        Thread t = new Thread (() => {
          instantiateSolarSystem(position, quat);
        });

        t.Start();
      }

      e.parentEpisode.OnEventComplete(e.uid);
     

}
 /// <summary>
 /// position and quat were captured on the calling thread, so the deferred system uses the pose at
 /// event time.
 /// </summary>
 void instantiateSolarSystem(Vector3 position, Quaternion quat){

    mDispatcher.Invoke(() => 
    {
      Actor solarsystem = GameObject.Instantiate(solarSystemPrefab, position, quat);
        
      ActorPool.AddActor(solarsystem);

      solarsystem.gameObject.name = "SolarSystem";
    });
  }

  
   //Create Bloom actor
   public void CreateBloomActor(string parameters, TimeLineEventData e) {
      
      Debug.Log("Creating Bloom Effect actor");

      // Same one-instance guard as the other camera effects: a new BloomEffect is added only while
      // none is pooled.
      if (ActorPool.FindActor<BloomEffect>() == null) {

        Actor bloomEffect = Camera.main.gameObject.AddComponent(typeof(BloomEffect)) as Actor;  
        ActorPool.AddActor(bloomEffect);

      }
       

      e.parentEpisode.OnEventComplete(e.uid);
     
  }
   //Create the machine learning actor
  	public void CreateMLActor(string parameters, TimeLineEventData e) {
		Debug.Log ("Creating machine learning actor");

		// Adds the tracker to the camera only if the pool holds no MLTracker yet.
		if (ActorPool.FindActor<MLTracker> () == null) {
			MLTracker tracker = Camera.main.gameObject.AddComponent(typeof(MLTracker)) as MLTracker;  

			ActorPool.AddActor (tracker);
		}

		e.parentEpisode.OnEventComplete (e.uid);

	}

    public void CreateARFeedActor(string parameters, TimeLineEventData e){
      Debug.Log ("Creating ar feed actor");

		if (ActorPool.FindActor<ARFeed> () == null) {
			ARFeed feed = Camera.main.gameObject.AddComponent(typeof(ARFeed)) as ARFeed;
            // normalBackground takes the after-star background color.
            feed.normalBackground = colorScheme.backgroundAfterStar;
			ActorPool.AddActor (feed);

			//change bg color if a backgroundRenderer is present
			ARCoreBackgroundRenderer arbgr = Camera.main.GetComponent<ARCoreBackgroundRenderer>();
			if (arbgr != null){
				arbgr.blobBrightColor = colorScheme.blobSpecularColor;
				arbgr.blobDarkColor = colorScheme.blobDiffuseColor;
				arbgr.heatBackgroundColor = colorScheme.backgroundDuringParticlePhase;
                // defaultBackCol takes red, green and blue from backgroundAfterAtom but alpha from
                // backgroundAfterStar.
                arbgr.defaultBackCol = new Vector4(colorScheme.backgroundAfterAtom.r, colorScheme.backgroundAfterAtom.g, colorScheme.backgroundAfterAtom.b, colorScheme.backgroundAfterStar.a);
			}
		}

		e.parentEpisode.OnEventComplete (e.uid);
    }

}
