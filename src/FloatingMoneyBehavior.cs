/*
 * Shows a money amount as a screen label that drifts with a set velocity and fades in colour over
 * time. Negative and non-negative amounts use separate colour pairs. The static helpers pick a
 * random spawn point along the top edge of an object.
 */
using System;
using UnityEngine;

[SerializeAll]
public class FloatingMoneyBehavior : MonoBehaviour {

  public static Vector3 RandomPositionInObject(Transform transform) {
    // Random x within the object's local x-scale around its centre; y sits half the y-scale above
    // the centre, and z is unchanged.
    float xPosition = transform.position.x + UnityEngine.Random.Range(-transform.localScale.x / 2.0f, transform.localScale.x / 2.0f);    
    return new Vector3(xPosition,
                       transform.position.y + transform.localScale.y / 2.0f,
                       transform.position.z);
  }

  public static Vector3 RandomPositionInObject(GameObject go) {
    return RandomPositionInObject(go.transform);
  }

  private int internalAmount;
  public Vector3 velocity;
  public float fadeTime = 1.0f;
  public GUIStyle textStyle;
  public Color negativeFull;
  public Color negativeFade;
  public Color positiveFull;
  public Color positiveFade;

  private Camera sceneCamera;
  private string uiString = string.Empty;

  public int amount {
    get {
      return this.internalAmount;
    }
    set {
      this.internalAmount = value;
      // Formats once on assignment, so OnGUI reuses the cached currency string each frame.
      this.uiString = this.internalAmount.ToString("C", Wallet.nfi);
    }
  }

  void Awake() {
    // Assigning through the property also fills uiString.
    this.amount = 0;
  }

  void Start() {
    this.sceneCamera = GameObject.FindGameObjectWithTag(Tags.mainCamera).GetComponent<Camera>();
  }
  
	// Update is called once per frame
	void Update() {
    transform.position += velocity * Time.deltaTime;
    // The object is never destroyed here; fadeTime simply keeps decreasing.
    fadeTime -= Time.deltaTime;
	}

  void OnGUI() {
    if (this.internalAmount < 0) {
      // Color.Lerp clamps its factor, so the label stays at the full colour while fadeTime is 1 or
      // more and reaches the fade colour at 0.
      GUI.color = Color.Lerp(this.negativeFade, this.negativeFull, this.fadeTime);
    } else {
      GUI.color = Color.Lerp(this.positiveFade, this.positiveFull, this.fadeTime);
    }
    Vector3 v = MyUI.MousePositionToUIPosition(this.sceneCamera.WorldToScreenPoint(transform.position));
    // Zero counts as positive.
    GUI.Label(new Rect(v.x, v.y, 50, 50), uiString, textStyle);
  }
}
