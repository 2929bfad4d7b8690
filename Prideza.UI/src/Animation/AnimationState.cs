/*
 * Three states an animation can be in: running, finished or canceled.
 */
namespace Prideza.UI.Animation {
	public enum AnimationState {
		Running, Finished, Canceled
	}
}
