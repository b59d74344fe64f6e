import UnityEngine
import UnityEngine.Old

class Player(MonoBehaviour):
    tracker as Tracker
    clip as AnimationClip
    componentName as string
    speed as single

    def Update(count as int):
        rigidbody.mass = 2
        transform.RotateOld(5)
        Application.LoadLevel("Main")
        active = gameObject.GetActive()
        children = transform.childCountOld
        transform.ResetOld()
        gameObject.SampleAnimation(clip, 1)
        widget as OldWidget = OldWidget()
        gameObject.AddComponent("OldWidget")
        gameObject.AddComponent(componentName)
        gameObject.Legacy(count)
        transform.Move(1, Mathf.Abs(speed))
