/*
 * What MainForm calls when the booked time comes. Program hands it the real runner or the test-mode
 * one; 0 means the shutdown went ahead, any other code gets the policy message.
 */

/// <summary>예약 시각에 컴퓨터를 끄는 일.</summary>
public interface IShutdownRunner {
    int Run();
}
