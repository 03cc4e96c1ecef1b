/*
 * Keeps the most recently started instance in a static field, so the static GenerateEntreeView can
 * clone that instance's prefab under the scene root and fill it from an entree. GenerateEntreeView
 * needs Start to have run first, and after OnDestroy the field is null again.
 */
using UnityEngine;

public class PizzaPassEntreeViewFactory : MonoBehaviour {

  [SerializeField]
  GameObject entreeViewPrefab;

  static PizzaPassEntreeViewFactory _instance;

  void Start() {
    _instance = this;
  }

  void OnDestroy() {
    _instance = null;
  }

  public static PizzaPassEntreeViewSWF GenerateEntreeView(PizzaPassEntree entree, bool needsImmediateVisible) {
    GameObject newObj = GameObject.Instantiate(_instance.entreeViewPrefab);
    newObj.transform.parent = ModuleControllerBase.SceneRootObject.transform;
    PizzaPassEntreeViewSWF newEntreeView = newObj.GetComponent<PizzaPassEntreeViewSWF>();

    newEntreeView.UpdateEntree(entree, needsImmediateVisible);
    return newEntreeView;
  }
}
