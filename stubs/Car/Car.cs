// Stand-in for the game's car physics classes (global namespace): the public fields that the
// mods read and write by name, and CarDynamics.SetWheelsParams, which hands each axle's settings
// to its wheels.
using System.Linq;
using UnityEngine;

public class Drivetrain : MonoBehaviour
{
    public float maxPower, maxPowerRPM, maxTorque, maxTorqueRPM, engineInertia;
    public float[] gearRatios = new float[0];
    public float finalDriveRatio, shiftUpRPM, shiftDownRPM, engageRPM, disengageRPM;
    public bool automatic, autoReverse, shifter = true;
    public int gear, neutral, first, firstReverse;
    public Wheel[] poweredWheels = new Wheel[0];
}

public class CarController : MonoBehaviour
{
    public bool TCS, ABS, ESP;
    public float TCSAllowedSlip, TCSMinVelocity, ABSAllowedSlip, ABSMinVelocity, ESPStrength, ESPMinVelocity;
}

public class AxisCarController : CarController { }

public class Axle
{
    public Wheel[] wheels = new Wheel[0];
    public float suspensionTravel, suspensionRate, bumpRate, reboundRate, fastBumpFactor, fastReboundFactor;
    public float forwardGripFactor = 1f, sidewaysGripFactor = 1f, maxSteeringAngle;
    public bool powered;
}

public class Axles : MonoBehaviour
{
    public Axle frontAxle = new Axle(), rearAxle = new Axle();
    public Axle[] otherAxles = new Axle[0];
}

public class Wheel : MonoBehaviour
{
    public float radius, rimRadius;
    public float suspensionTravel, suspensionRate, forwardGripFactor, sidewaysGripFactor, maxSteeringAngle;
}

public class CarDynamics : MonoBehaviour
{
    public void SetWheelsParams()
    {
        var axles = GetComponent<Axles>();
        foreach (var axle in new[] { axles.frontAxle, axles.rearAxle }.Concat(axles.otherAxles))
            foreach (var wheel in axle.wheels)
            {
                wheel.suspensionTravel = axle.suspensionTravel;
                wheel.suspensionRate = axle.suspensionRate;
                wheel.forwardGripFactor = axle.forwardGripFactor;
                wheel.sidewaysGripFactor = axle.sidewaysGripFactor;
                wheel.maxSteeringAngle = axle.maxSteeringAngle;
            }
    }
}
