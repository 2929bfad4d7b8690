/*
 * Two states for the UI: running or waiting.
 */
namespace Prideza.UI {
	public enum UIState {
		Running, Waiting
	}
}
