// Stand-in for the game (Minecraft 1.8.9), whose client and download servers are not rebuilt here:
// it appends the JVM and game arguments it was started with to standin-launch.txt in its working
// folder and exits 0, so a test can see what the launcher passed.
import java.io.FileWriter;
import java.io.IOException;
import java.lang.management.ManagementFactory;

public class StandInGame {
    public static void main(String[] args) throws IOException {
        try (FileWriter out = new FileWriter("standin-launch.txt", true)) {
            out.write("jvm: " + String.join(" ", ManagementFactory.getRuntimeMXBean().getInputArguments()) + "\n");
            out.write("game: " + String.join(" ", args) + "\n");
        }
    }
}
