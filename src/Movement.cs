using UnityEngine;

public class Movement : MonoBehaviour {
    //The speed the object should move at
    public float speed = 10f;
    //Use these to specify the axes to use, in case you want a different mapping
    public string Hor = "Horizontal";
    public string Ver = "Vertical";
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        //Get the input values
        float x = Input.GetAxis(Hor);
        float y = Input.GetAxis(Ver);
        //If we actually have any value do this
        if (x > 0.1f || x < -0.1f || y > 0.1f || y < -0.1f)
        {
            //Make a new vector with zero z
            Vector3 translation = new Vector3(x, y, 0);
            //Multiply the vector by speed and DeltaTime, so we don't dash when the framerate falls
            translation *= this.speed * Time.deltaTime;
            //Translate our object by it's move vector
            transform.Translate(translation);
        }
    }
}
