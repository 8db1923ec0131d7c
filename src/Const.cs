/*
 * Compile-time sizes and limits for buffers, images, files, particle types, track IDs,
 * measurements, hits, selections and display rows.
 */
using UnityEngine;

public class Const {
	public const int BufferSize = 1024 * 64;
	public const int ImageSize = 1024 * 128;
	public const int FileSize = 32768000;
	public const int Types = 30;
	public const int LiveTrackIDs = 3500;
	public const int TrackIDs = 30000;
	public const int Measurements = 150000;
	public const int Hits = 5000;
	public const int SelectedParticles = 10;
	public const int DisplayRows = 16;
}
