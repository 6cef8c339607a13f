// An object of a room that must get ready (Prepare) before the room is shown, and tells when it is (IsReady).
public interface IRoomObjectSynchronizer {
	void Prepare();
	bool IsReady();
}
