/*
 * Gives do-nothing methods for use as empty actions, and a core that sets the engine search
 * directory to Content and initializes the input engine.
 */
using ComponentFramework;
using MTV3D65;

namespace OctreeRendering {
  public static class ActionHelper {
    public static void NullAction() {
      /* Do nothing */
    }

    public static void NullAction<T>(T t) {
      /* Do nothing */
    }
  }

  class Core : ComponentFramework.Core {
    protected override void Initialize() {
      base.Engine.SetSearchDirectory("Content");
      base.InputEngine.Initialize(true, true);
    }
  }
}
