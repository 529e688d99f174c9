// parsed by name from the transition XML's <type>
public enum TRANS_TYPE {
	NONE, POSITION, ROTATION, SCALE, COLOR, NUMBER, PARENT
}
