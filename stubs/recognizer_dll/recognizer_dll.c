/* Stand-in for recognizer_dll.dll, an incremental handwriting recognizer that cannot be had:
   it only keeps the state that its two entries start and reset. */
static int initialized = 0;
static int incrementalStrokes = 0;

void InitTextRecognizer(void)
{
    initialized = 1;
    incrementalStrokes = 0;
}

void ResetIncrementalInfo(void)
{
    incrementalStrokes = 0;
}
