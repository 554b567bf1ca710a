/*
 * Scrolls an endless road under the vehicle. Awake sizes the ring from the section prefab. Start
 * generates the background and instantiates the linked sections. Update moves every section back
 * each frame and jumps any that reach the rear edge to the front. The wheels spin at a fixed rate,
 * and while sound is on and the game is not paused, Perlin noise impulses shake the vehicle's
 * rigidbody. OnDisable tears everything down and turns back on the colliders that CreateSections
 * switched off.
 */
using UnityEngine;

public class IntroController : MonoBehaviour
{
	
	//Road info
	private GameObject thisRoadSection;
	private string roadSectionProject;
	public Vehicle vehicle;
	public float roadTranslateSpeed;
	
	private float roadSectionLength;
	/// <summary>
	/// Whole sections that fit in roadLength; e.g. 400 over a section length of 50 gives 8. The
	/// length is truncated to int before dividing.
	/// </summary>
	private int numRoadSections;
	private SectionLink[] sections;

	//Car info
	public float vehicleWheelSpeed = 330;
	public float vehicleVibrationScale = 100;


	private float roadHalfLength;

	public int roadLength = 400;
	//==============================================================//



	void Awake () 
	{
		thisRoadSection = Resources.Load<GameObject>(Global.ResourceRoot + "/IntroRoadSection");
		roadSectionLength = thisRoadSection.transform.Find("EndPoint").transform.localPosition.z;
		roadHalfLength = roadLength / 2;
		numRoadSections = roadLength / (int) roadSectionLength;
	}

	void Start () 
	{
		//Create the background mountains;
		transform.Find("BackgroundMountains").GetComponent<WorldSection>().Generate();
		
		CreateSections();

		//Randomize the wheel rotations
		for(int i = 0; i < vehicle.wheels.Length; i++) 
		{
			vehicle.wheels[i].wheelMeshxForm.localEulerAngles = new Vector3(Random.Range(0, 360), 0 , 0);
		}
	}


	
	void Update () 
	{
		if (vehicle == null)
		{
			return;
		}

		UpdateSections();
		
		RotateVehicleWheels();
		if (!GameManager.muted && !GameManager.instance.paused)
			AddVehiclePhysicsVibrations();

	}



	void OnDisable()
	{
		transform.Find("BackgroundMountains").GetComponent<WorldSection>().TearDown();
		if (sections != null)
		{
			for (int i = 0; i < numRoadSections; i++)
			{
				//Set all the colliders back to colliders (only if disabled)
				if (sections[i].colliders != null)
				{
					foreach(Collider col in sections[i].colliders)
					{
						col.enabled = true;
					}
					// Nulling the array marks these colliders as restored, so a later OnDisable
					// skips them.
					sections[i].colliders = null;
				}
				//Tear down the road section
				sections[i].mySection.GetComponent<WorldSection>().TearDown();
			}
		}
	}


	void CreateSections()
	{
		sections = new SectionLink[numRoadSections];
		// Sections are laid from the front backwards; e.g. a half length of 200 and a section
		// length of 50 give z 200, 150, 100 and so on.
		float zOffset = roadHalfLength;
		
		//Instantiate all the sections
		for(int i = 0; i < numRoadSections; i++)
		{
			sections[i] = new SectionLink();
			sections[i].mySection = Object.Instantiate(thisRoadSection, Vector3.zero, Quaternion.identity) as GameObject;
			sections[i].mySection.name = thisRoadSection.name;
			
			//Parent them
			sections[i].mySection.transform.parent = transform;
			sections[i].mySection.transform.localPosition = new Vector3(0,0, zOffset);
			
			sections[i].mySection.GetComponent<WorldSection>().Generate(Random.Range(int.MinValue, int.MaxValue));
			// Only colliders on active objects are collected, and these are the ones OnDisable
			// turns back on.
			sections[i].colliders = sections[i].mySection.GetComponentsInChildren<Collider>(false);

			//Set all the colliders to be not colliders (improves performance)
			foreach(Collider col in sections[i].colliders)
			{
				col.enabled = false;
			}
			
			//increase the offset
			zOffset -= roadSectionLength;
		}
		
		
		//Link them all to their next and previous
		for(int i = 0; i < numRoadSections; i++)
		{
			
			//If first link to the last
			if(i == 0)
			{
				// Section 0 reads sections[1], so the ring needs at least two sections.
				sections[0].prevSection = sections[sections.Length - 1].mySection;
				sections[0].nextSection = sections[1].mySection;
				
			}
			//if it's the last set the first as the next
			else if (i == sections.Length - 1)
			{
				sections[sections.Length - 1].nextSection = sections[0].mySection;
				sections[sections.Length - 1].prevSection = sections[sections.Length - 2].mySection;
			}
			//else it's just the factory standard
			else
			{
				sections[i].prevSection = sections[i - 1].mySection;
				sections[i].nextSection = sections[i + 1].mySection;
			}
		}
		
	}
	
	
	void UpdateSections()
	{
		for(int i = 0; i < numRoadSections; i++)
		{
			// A section at or past the rear edge moves to the EndPoint of its next section. Next
			// sits behind it in the ring, but because it started further back it has already
			// wrapped and is now frontmost; e.g. the last section wraps first, onto the far end of
			// section 0.
			if (sections[i].mySection.transform.localPosition.z <= -roadHalfLength)
			{
				sections[i].mySection.transform.position = sections[i].nextSection.transform.Find("EndPoint").transform.position;
			}

			sections[i].mySection.transform.Translate(Vector3.back * roadTranslateSpeed * Time.deltaTime);
		}
	}


	void RotateVehicleWheels()
	{
		//make the wheels spin
		for(int i = 0; i < vehicle.wheels.Length; i++)
		{
			vehicle.wheels[i].wheelMeshxForm.Rotate((Time.smoothDeltaTime * vehicleWheelSpeed), (Time.smoothDeltaTime * 0), (Time.smoothDeltaTime * 0));
		}
	}

	void AddVehiclePhysicsVibrations()
	{
		float multiplier = 1f;
		float multiplier2 = 4f;
		// Perlin noise sampled along time at four times speed gives a smooth value of roughly 0 to
		// 1.
		float perlinPosition = multiplier *  Mathf.PerlinNoise(Time.time * multiplier2, 0);

		// Bikes get an eighth of the impulse; e.g. noise 0.5 with scale 100 gives 50 down for a
		// car and 6.25 for a bike.
		if (vehicle.isBike)
			vehicle.rBody.AddForce(Vector3.down * perlinPosition * vehicleVibrationScale / 8, ForceMode.Impulse);
		else
			vehicle.rBody.AddForce(Vector3.down * perlinPosition * vehicleVibrationScale, ForceMode.Impulse);
	}
}
