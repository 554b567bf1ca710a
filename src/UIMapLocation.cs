/*
 * Drives one map location: its plate, its pin icon, its completion label and its optional
 * progression line. Initialize links the location to its database entry, copies the pin material
 * and starts loading the pin sprite; the sprite callback sets bReady, and the coroutines wait for
 * that flag. ScaleIn pops the plate and pin in with a delay staggered by index, then fades to the
 * stored saturation. Saturation and selection requests that arrive before the pop-in ends are only
 * stored, and are applied once finishedScaling is set. OnEnable and OnDisable reset the location
 * to hidden, so each activation needs a new ScaleIn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMapLocation : MonoBehaviour {
  public string                 themeMapLocation      = string.Empty;
  private int                   databaseIdx           = 0;
  /// <summary>
  /// Set by the pin sprite callback; both coroutines wait on it.
  /// </summary>
  private bool                  bReady                = false;
  private bool                  bAwake                = false;
  /// <summary>
  /// Last requested saturation from 0 to 1, kept until it can be applied.
  /// </summary>
  private float                 saturation            = 0f;
  private Text                  locationCompletionTxt = null;
  private TweenScale            locationIconSelectedTween = null;

  private bool                  selected;

  public Vector3 pinPosition { get { return pinImage.transform.position; } }
  public Vector3 position { get { return pinImage.transform.position; } }

  // Instance Access
  [System.NonSerialized]
  public FilledPath2D           progressionLine       = null;
  // Scene Link References
  private Button                button                = null;
  private WorldMapRig.MapPlate  mapPlate              = null;
  private Color                 solidColor;
  private Color                 desaturatedColor;
  private Image                 pinImage              = null;
  private Material              pinMaterial           = null;

  public static int             imagesLoading         = 0;

  private static Dictionary<string, byte[]> data      = new Dictionary<string, byte[]>();

  public void Awake() {
    // Guarded so that Initialize can call Awake safely whether or not Unity has already run it.
    if( bAwake ) {
      return;
    }

    pinImage                      = transform.Get<Image>( "Icon" );
    locationCompletionTxt         = pinImage.Get<Text>( "Completion" );
    locationCompletionTxt.SetActiveContent( (string)null );
    locationIconSelectedTween     = pinImage.Get<TweenScale>();
    bAwake                        = true;
  }

  // Core Functions
  public void Initialize( System.Action onClick ) {
    Awake();
    // Locate and Interface Progression Line
    Transform progressionTr         = transform.Find( "Progression" );
    if( progressionTr ) {
      progressionLine               = progressionTr.Get<FilledPath2D>();
    }
    // Cache info from ThemeMapDatabase
    Button localButton              = pinImage.Get<Button>();
    button                          = localButton;
    // Wraps onClick so that the button invokes the caller's action.
    localButton.Set( () => {
      onClick();
    } );
    // Setup Visuals
    pinImage.enabled                = false;                // Hide Pin Icon during initial loading
    ThemeMapDatabase.MapLocation mapLocale                  = System.Array.Find( ThemeMapDatabase.instance.content, (iter) => iter.id == themeMapLocation );
    // Cache Theme Information
    databaseIdx                     = ThemeMapDatabase.instance.GetMapIndex( mapLocale.theme );
    mapLocale                       = Seasons.ApplyThemeHijack( mapLocale );
    solidColor                      = mapLocale.mapPlateColor;
    // A plain average of the three channels; (0.9, 0.3, 0.0) gives grey 0.4.
    float gray                      = ( solidColor.r + solidColor.g + solidColor.b ) * 0.33333334f;
    desaturatedColor                = new Color( gray, gray, gray );
    mapPlate                        = WorldMapRig.instance.GetPlateObj( databaseIdx );
    // Prepare Visuals (a new Initialize replaces the copy made by the last one)
    if( pinMaterial != null ) {
      Destroy( pinMaterial );
    }
    // A copy for each location, so setting _Saturation changes only this pin.
    pinMaterial                     = new Material( pinImage.material );
    pinImage.material               = pinMaterial;
    mapPlate.SetScale( 0f );
    finishedScaling                 = false;
    if( progressionLine != null ) {
      progressionLine.gameObject.SetActive( true );
    }
    // Load pin image for map sign
    mapLocale.LoadPin( (spr) => {
      // The callback can run after this component is destroyed; Unity's overloaded equality
      // reports a destroyed object as null.
      if( this == null ) {
        return;             // "is this still alive" check for WaitForImage()
      }
      pinImage.sprite               = spr;                  // Assign map pin texture
      pinImage.enabled              = true;                 // Setup Map Pin for Activiation
      // Moves the pin under the shared pins container and keeps its world position.
      pinImage.transform.SetParent( WorldMap.instance.locationPins, true );
      pinImage.transform.localScale = Vector3.zero;         // Hide Map Pin before map is activated
      bReady                        = true;                 // Set activation as ready
    } );
  }

  private IEnumerator UnlockArea() {
    // Show Pin will wait while Resources are loading
    while( !bReady ) {
      yield return null;
    }
    // Tween in Location on Glow
    float elapsed                   = 0f;
    while( elapsed < 1f ) {
      SetSaturation( elapsed );
      // Doubling the step makes the fade from 0 to 1 take about half a second.
      elapsed                       += Time.deltaTime * 2f;
      yield return null;
    }

    SetSaturation( 1f );
  }

  public bool 
  finishedScaling { get; private set; } = false;

  private IEnumerator ScaleInPlate( int selected ) {
    // Show Pin will wait while Resources are loading
    while( !bReady ) {
      yield return null;
    }

    // Starts at full colour, then fades down to the stored saturation at the end.
    ApplySaturation( 1f );
    // Align Scale Values
    SetScale( 0f );
    // Show Hidden Pin after loading is complete
    pinImage.enabled                      = true;
    // Wait Before Scaling
    yield return new WaitForSeconds( 0.1f * Mathf.Abs( databaseIdx - selected ) );
    // Tween in Location on Glow
    float elapsed                   = 0f;
    while( elapsed < 1f ) {
      SetScale( WorldMap.instance.platePopInCurve.Evaluate( elapsed ) );
      // The pop-in curve is sampled over about a quarter second.
      elapsed                       += Time.deltaTime * 4f;
      yield return null;
    }

    SetScale( 1f );

    yield return new WaitForSeconds( 0.5f );

    elapsed                   = 0f;
    while( elapsed < 1f ) {
      ApplySaturation( Mathf.Lerp( 1f, saturation, elapsed ) );
      // Fades from full colour to the stored saturation in about a sixth of a second.
      elapsed                       += Time.deltaTime * 6f;
      yield return null;
    }

    ApplySaturation( saturation );
    finishedScaling = true;

    // Applies a selection that was requested while the pop-in ran; the parameter hides the field,
    // hence this.selected.
    SetSelected( this.selected );
  }

  public void SetScale( float scale ) {
    mapPlate.SetScale( scale );
    Vector3 pinScale            = new Vector3( scale, scale, scale );
    Transform tr                = pinImage.transform;
    tr.localScale               = pinScale;
  }

  public void SetSaturation( float value ) {
    saturation = value;
    // Before the pop-in finishes, the value is only stored; ScaleInPlate applies it at its end.
    if( finishedScaling ) {
      ApplySaturation( saturation );
    }
  }

  private void ApplySaturation( float value ) {
    // Maps 0 to 1 onto 0.25 to 1, so even a fully locked plate keeps a quarter of its colour; the
    // shader value keeps a floor of 0.15.
    Color modified = Color.Lerp( desaturatedColor, solidColor, Mathf.Lerp( 0.25f, 1f, value ) );
    mapPlate.SetColor( modified );
    pinMaterial.SetFloat( "_Saturation", Mathf.Lerp( 0.15f, 1f, value ) );
  }

  public void SetProgression( float value ) {
    if( progressionLine ) {
      progressionLine.SetFill( value );
    }
  }

  public void SetLocked( bool locked, bool newUnlock = false ) {
    if( locked ) {
      SetSaturation( 0f );
    } else if( newUnlock ) {
      // Animates from 0 to 1 through SetSaturation, so the fade shows only if the pop-in has
      // already finished.
      StartCoroutine( UnlockArea() );
    } else {
      SetSaturation( 1f );
    }
  }
  public void SetLabel( string value ) {
    locationCompletionTxt.SetActiveContent( value );
  }

  public void SetSelected( bool on ) {
    selected = on;

    if( finishedScaling ) {
      if( on ) {
        locationIconSelectedTween.mode = TweenMode.PingPong;
        locationIconSelectedTween.Play();
      } else {
        // Switches to a single play but does not stop the tween; OnDisable is where it is stopped.
        locationIconSelectedTween.mode = TweenMode.Once;
      }
    }
  }

  public void EnableInteraction( bool on ) {
    if( button != null ) {
      button.interactable               = on;
    }
  }

  // Unity Event Functions
  public void ScaleIn( int selected ) {
    StartCoroutine( ScaleInPlate( selected ) );
  }

  public void OnEnable() {
    Reset();
  }

  private void OnDisable() {
    Reset();

    locationIconSelectedTween.mode = TweenMode.Once;
    locationIconSelectedTween.Stop();
  }

  private void OnDestroy() {
    if( pinMaterial != null ) {
      Destroy( pinMaterial );
    }
  }

  // Private Functions
  private void Reset() {
    // mapPlate is null until Initialize runs, so this can be reached before any plate exists.
    if( gameObject == null ) {
      return;
    }

    if( mapPlate != null ) {
      SetScale( 0f );
    }

    if( pinImage != null ) {
      pinImage.enabled                        = false;
    }

    if( locationCompletionTxt != null ) {
      locationCompletionTxt.SetActiveContent( (string)null );
    }

    // Makes SetSaturation and SetSelected store values again until the next ScaleIn completes.
    finishedScaling = false;
  }
}
