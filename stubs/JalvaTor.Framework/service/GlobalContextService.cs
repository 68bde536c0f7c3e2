// Stand-in for the maker's framework: the program-wide current ARM and user.
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.service
{
    public static class GlobalContextService
    {
        private static Arm currentArm;
        private static UserProfile currentUser;

        public static Arm GetCurrentArm() { return currentArm; }
        public static void SetCurrentArm(Arm arm) { currentArm = arm; }
        public static UserProfile GetCurrentUser() { return currentUser; }
        public static void SetCurrentUser(UserProfile user) { currentUser = user; }
    }
}
