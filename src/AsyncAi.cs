/*
 * Runs an IStrategy on one DecisionRequest, on a new thread by default, so the caller can poll
 * IsDone() and then read CalculatedResponse and LastThinkTimeMs. StartThinking clears the previous
 * result and the done flag before starting, and ThinkThread times the strategy call and sets the
 * flag only as its last step.
 */
using System.Threading;
using System.Diagnostics;
using Netrunner.Protocol;

public class AsyncAi
{
    /// <summary>
    /// When false, StartThinking runs the strategy on the calling thread, so IsDone() is already
    /// true when it returns.
    /// </summary>
    static readonly bool RunOnBackgroundThread = true;

    /// <summary>
    /// 0 while a request is being worked on, 1 once the response is stored; an int so it can be set
    /// with Interlocked.
    /// </summary>
    int mIsDone = 0;
    IStrategy mStrategy;
    
    DecisionRequest mCurrentRequest;
    public DecisionResponse CalculatedResponse;

    public bool ObserveOnly = false;

    public bool IsDone()
    {
        return mIsDone == 1;
    }

    public long LastThinkTimeMs { get; private set; }
    
    Stopwatch mThinkTimer = new Stopwatch();
    
    public AsyncAi(IStrategy strategy)
    {
        mStrategy = strategy;
    }

    public void StartThinking(DecisionRequest request)
    {
        CalculatedResponse = null;
        mIsDone = 0;
        mCurrentRequest = request;

        if (RunOnBackgroundThread) {
            var thread = new Thread(ThinkThread);
            thread.Start();
        } else {
            ThinkThread();
        }

    }

    private void ThinkThread()
    {
        mThinkTimer.Reset();
        mThinkTimer.Start();
        CalculatedResponse = mStrategy.GetResponse(mCurrentRequest);
        mThinkTimer.Stop();
        LastThinkTimeMs = mThinkTimer.ElapsedMilliseconds;

        // Set after CalculatedResponse and LastThinkTimeMs are written; Interlocked.Exchange is a
        // full fence, so a caller that sees IsDone() true also sees those values.
        Interlocked.Exchange(ref mIsDone, 1);
    }
}
